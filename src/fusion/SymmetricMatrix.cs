/*
 * Keeps a symmetric matrix as lower-triangle triplets and builds new matrices by summing or
 * scaling, leaving both operands unchanged.
 */
namespace evnerel.fusion {
  /// <summary>
  /// A symmetric matrix of order Dim kept as lower-triangle triplets (i >= j). Entries with the
  /// same (i,j) add up.
  /// </summary>
  public class SymmetricMatrix {
    private int Dim;
    private int[] Subi;
    private int[] Subj;
    private double[] Val;

    public SymmetricMatrix(int dim, int[] subi, int[] subj, double[] val) {
      Dim = dim; Subi = subi; Subj = subj; Val = val;
    }

    public int Getdim() { return Dim; }

    public SymmetricMatrix Add(SymmetricMatrix m) {
      // The orders must match. The result concatenates the two triplet lists, this one first, so
      // equal (i,j) pairs stay separate entries that add up.
      if (m.Dim != Dim)
        throw new DimensionError("Mismatching matrix dimensions");
      int n = Subi.Length;
      int[] subi = new int[n + m.Subi.Length], subj = new int[n + m.Subi.Length];
      double[] val = new double[n + m.Subi.Length];
      System.Array.Copy(Subi, subi, n); System.Array.Copy(m.Subi, 0, subi, n, m.Subi.Length);
      System.Array.Copy(Subj, subj, n); System.Array.Copy(m.Subj, 0, subj, n, m.Subj.Length);
      System.Array.Copy(Val, val, n); System.Array.Copy(m.Val, 0, val, n, m.Val.Length);
      return new SymmetricMatrix(Dim, subi, subj, val);
    }

    /// <summary>
    /// Only the values go into a new array; Subi and Subj are shared with this matrix.
    /// </summary>
    public SymmetricMatrix Mul(double v) {
      double[] val = new double[Val.Length];
      for (int k = 0; k < Val.Length; ++k) val[k] = v * Val[k];
      return new SymmetricMatrix(Dim, Subi, Subj, val);
    }
  }
}
