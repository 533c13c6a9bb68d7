namespace evnerel.fusion.Utils {
  /// <summary>
  /// Array copies and small math helpers.
  /// </summary>
  public static class Tools {
    /// Returns a copy of a (null gives null).
    public static int[] Arraycopy(int[] a) { return a == null ? null : (int[])a.Clone(); }
    public static long[] Arraycopy(long[] a) { return a == null ? null : (long[])a.Clone(); }
    public static double[] Arraycopy(double[] a) { return a == null ? null : (double[])a.Clone(); }

    /// Copies n entries of src from srcoff to dst from dstoff.
    public static void Arraycopy(int[] src, int srcoff, int[] dst, int dstoff, int n) { System.Array.Copy(src, srcoff, dst, dstoff, n); }
    public static void Arraycopy(long[] src, int srcoff, long[] dst, int dstoff, int n) { System.Array.Copy(src, srcoff, dst, dstoff, n); }
    public static void Arraycopy(double[] src, int srcoff, double[] dst, int dstoff, int n) { System.Array.Copy(src, srcoff, dst, dstoff, n); }

    public static double Sqrt(double v) { return System.Math.Sqrt(v); }
  }
}
