// Stand-in for jtLib's Do() extension: runs an action on each element of a sequence, at once.
namespace jtLib
{
    public static class EnumerableExtensions
    {
        public static void Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source.ToList())
            {
                action(item);
            }
        }
    }
}
