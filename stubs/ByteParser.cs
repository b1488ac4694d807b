// Stand-in for the maker's Stepico.ByteParser package: writes a value as binary through MessagePack.
using MessagePack;
using MessagePack.Resolvers;

namespace Stepico.ByteParser.DataTypes;

public static class ByteParserExtensions
{
    public static byte[] ToBytes<T>(this T value)
    {
        return MessagePackSerializer.Serialize(value, ContractlessStandardResolver.Options);
    }
}
