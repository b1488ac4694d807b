// Stand-in for the maker's Stepico.ObjectExtensions package: converts a value to the type asked for.
namespace Stepico.ObjectExtensions;

public static class ObjectValueExtensions
{
    /// <summary>
    /// Null gives default(T); any other value is converted to T, e.g. "true" to true and "30" to 30.
    /// </summary>
    public static T GetValue<T>(this object? value)
    {
        return value is null ? default! : (T)Convert.ChangeType(value, typeof(T));
    }
}
