namespace evnerel.fusion {
  /// <summary>
  /// Array helpers used by Model and the expressions.
  /// </summary>
  public class CommonTools {
    /// Returns an array of length newsize that starts with the contents of a.
    public static int[] Resize(int[] a, int newsize) {
      int[] r = new int[newsize];
      System.Array.Copy(a, r, System.Math.Min(a.Length, newsize));
      return r;
    }
    public static long[] Resize(long[] a, int newsize) {
      long[] r = new long[newsize];
      System.Array.Copy(a, r, System.Math.Min(a.Length, newsize));
      return r;
    }

    /// <summary>
    /// Sorts perm[first..last) so that key1[perm[i]] ascends, with key2[perm[i]] (when not null)
    /// breaking ties, and then the entry of perm itself.
    /// </summary>
    public static void ArgQsort(long[] perm, long[] key1, long[] key2, long first, long last) {
      if (last - first < 2) return;
      System.Array.Sort(perm, (int)first, (int)(last - first), System.Collections.Generic.Comparer<long>.Create((a, b) => {
        int c = key1[a].CompareTo(key1[b]);
        if (c == 0 && key2 != null) c = key2[a].CompareTo(key2[b]);
        return c != 0 ? c : a.CompareTo(b);
      }));
    }
  }
}
