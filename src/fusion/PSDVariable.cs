namespace evnerel.fusion {
  /// <summary>
  /// A variable whose slices along axes conedim1 and conedim2 are symmetric semidefinite matrices,
  /// one per combination of the other axes, in row-major order. Model passes the matrices' lower
  /// triangles, each in column-major order. Every element of the shape is stored: (i,j) and (j,i)
  /// share the encoded element -(e)-1. It cannot be removed, so its block id is kept as
  /// -(barvarid)-1.
  /// </summary>
  public class PSDVariable : ModelVariable, SymmetricVariable {
    public PSDVariable(Model model, string name, int barvarid, int[] shape, int conedim1, int conedim2, long[] nativeidxs)
      : base(model, name, -(barvarid + 1), shape, null, new long[Set.Size(shape)]) {
      int c1 = (conedim1 < conedim2) ? conedim1 : conedim2;
      int c2 = (conedim1 < conedim2) ? conedim2 : conedim1;
      int nd = shape.Length;
      int n = shape[c1];
      int[] idx = new int[nd];
      for (int p = 0; p < Nidxs.Length; ++p) {
        // idx is the row-major index of element p.
        long rem = p;
        for (int d = nd - 1; d >= 0; --d) {
          idx[d] = (int)(rem % shape[d]);
          rem /= shape[d];
        }
        int k = 0;
        for (int d = 0; d < nd; ++d)
          if (d != c1 && d != c2)
            k = k * shape[d] + idx[d];
        int r = (idx[c1] > idx[c2]) ? idx[c1] : idx[c2];
        int c = (idx[c1] > idx[c2]) ? idx[c2] : idx[c1];
        // Column c of the lower triangle starts after c*n - c*(c-1)/2 entries; for n = 3 the
        // order is (0,0),(1,0),(2,0),(1,1),(2,1),(2,2).
        long e = nativeidxs[k * n * (n + 1) / 2 + c * n - c * (c - 1) / 2 + r - c];
        Nidxs[p] = -(e + 1);
      }
    }
  }
}
