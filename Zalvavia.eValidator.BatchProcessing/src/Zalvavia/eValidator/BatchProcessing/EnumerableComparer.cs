namespace Zalvavia.eValidator.BatchProcessing;

/// <summary>
/// Compares two sequences element by element; the first difference decides, and a sequence that
/// is a prefix of the other comes first.
/// </summary>
public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
{
    public int Compare(IEnumerable<T> x, IEnumerable<T> y)
    {
        using var left = x.GetEnumerator();
        using var right = y.GetEnumerator();
        while (true)
        {
            var hasLeft = left.MoveNext();
            var hasRight = right.MoveNext();
            if (!hasLeft || !hasRight)
            {
                return hasLeft.CompareTo(hasRight);
            }

            var result = Comparer<T>.Default.Compare(left.Current, right.Current);
            if (result != 0)
            {
                return result;
            }
        }
    }
}
