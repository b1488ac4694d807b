// Stand-in for the maker's Stepico.Types package: the marker interface of its data transfer objects.
namespace Stepico.Types.Interfaces;

public interface IBaseDTO
{
}
