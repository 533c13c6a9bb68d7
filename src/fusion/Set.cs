namespace evnerel.fusion {
  /// <summary>
  /// Helpers on shapes.
  /// </summary>
  public class Set {
    /// Number of elements in a shape: the product of its dimensions (1 for a scalar).
    public static long Size(int[] shape) {
      long r = 1;
      for (int i = 0; i < shape.Length; ++i) r *= shape[i];
      return r;
    }

    /// True when the two shapes have the same dimensions.
    public static bool Match(int[] a, int[] b) {
      if (a.Length != b.Length) return false;
      for (int i = 0; i < a.Length; ++i)
        if (a[i] != b[i]) return false;
      return true;
    }
  }
}
