/*
 * Reorders an int array in place to select one element by rank, with no extra allocation. find
 * runs a quickselect on the inclusive range from..to: it uses a median-of-three pivot and narrows
 * the range until the element that would sit at the middle index is in place. It returns that
 * element, which is the median for odd-length ranges. swap is the only helper it uses.
 */
namespace com.zalrenex.welrilio.model
{
    public class MedianFilter
    {
        private MedianFilter()
        {
        }

        public static void swap(int[] a, int i1, int i2)
        {
            int va1 = a[i1];

            a[i1] = a[i2];
            a[i2] = va1;
        }

        /// <summary>
        /// Each pass puts the median of a[k], a[p], a[l] at k as pivot and partitions around it. It
        /// keeps only the side holding mid. For {5,1,4,2,3} over 0..4, mid is 2, the array ends
        /// sorted, and 3 is returned.
        /// </summary>
        public static int find(int[] a, int from, int to)
        {
            int k = from;
            int l = to;
            int mid = ((k + l) / 2);

            for (; ; )
            {
                if (l <= k)
                {
                    return a[mid];
                }
                if (l == k + 1)
                {
                    if (a[k] > a[l])
                    {
                        swap(a, k, l);
                    }
                    return a[mid];
                }

                int p = (k + l) / 2;

                if (a[p] > a[l])
                {
                    swap(a, p, l);
                }
                if (a[k] > a[l])
                {
                    swap(a, k, l);
                }
                if (a[p] > a[k])
                {
                    swap(a, p, k);
                }

                swap(a, p, k + 1);

                int i = k + 1;
                int j = l;
                int pivot = a[k];

                for (; ; )
                {
                    do
                    {
                        i = i + 1;
                    } while (a[i] < pivot);
                    do
                    {
                        j = j - 1;
                    } while (a[j] > pivot);

                    if (j < i)
                    {
                        break;
                    }

                    swap(a, i, j);
                }

                swap(a, k, j);

                if (j <= mid)
                {
                    k = i;
                }
                if (j >= mid)
                {
                    l = j - 1;
                }
            }
        }
    }
}
