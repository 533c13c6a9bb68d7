/*
 * Holds an N by N symmetric expression as a list of matrices, a list of variables and an optional
 * constant matrix, and combines such expressions by addition and scaling. Each operation returns a
 * new instance built from its operands, after checking that dimensions agree where two operands
 * meet.
 */
namespace evnerel
{
namespace fusion
{
public class SymmetricExpr
{
  protected internal SymmetricExpr(int n, SymmetricMatrix[] Ms, evnerel.fusion.Variable[] xs, SymmetricMatrix b)
  {
    N = n; this.Ms = Ms; Xs = xs; B = b;
  }

  /// <summary>
  /// Folds m into the constant term, which becomes m itself when there was none; the matrix and
  /// variable arrays are shared with e.
  /// </summary>
  protected internal static SymmetricExpr Add(SymmetricExpr e, SymmetricMatrix m)
  {
    if (e.N != m.Getdim())
      throw new DimensionError("Dimension does not match");

    return new SymmetricExpr(e.N, e.Ms, e.Xs, (e.B != null) ? e.B.Add(m) : m);
  }

  /// <summary>
  /// Scales every matrix and the constant by v; the variable array is reused as it stands.
  /// </summary>
  protected internal static SymmetricExpr Mul(SymmetricExpr e, double v)
  {
    int n = e.N;
    SymmetricMatrix[] m = new SymmetricMatrix[e.Ms.Length]; for (int i = 0; i < e.Ms.Length; ++i) m[i] = e.Ms[i].Mul(v);
    Variable[] xs = e.Xs;
    SymmetricMatrix b = (e.B != null) ? e.B.Mul(v) : null;

    return new SymmetricExpr(n, m, xs, b);
  }

  /// <summary>
  /// Concatenates both matrix lists and both variable lists with lhs entries first; the constants
  /// are summed when both exist, otherwise whichever is non-null is kept, or none.
  /// </summary>
  protected internal static SymmetricExpr Add(SymmetricExpr lhs, SymmetricExpr rhs)
  {
    if (lhs.N != rhs.N)
      throw new DimensionError("Mismatching dimensions of operands");

    SymmetricMatrix[] Ms = new SymmetricMatrix[lhs.Ms.Length + rhs.Ms.Length];
    Variable[] xs = new Variable[lhs.Xs.Length + rhs.Xs.Length];

    int lidx = lhs.Ms.Length; for (int i = 0; i < lhs.Ms.Length; ++i) Ms[i] = lhs.Ms[i];
    for (int i = 0; i < rhs.Ms.Length; ++i) Ms[i + lidx] = rhs.Ms[i];

    int xidx = lhs.Xs.Length; for (int i = 0; i < lhs.Xs.Length; ++i) xs[i] = lhs.Xs[i];
    for (int i = 0; i < rhs.Xs.Length; ++i) xs[i + xidx] = rhs.Xs[i];

    SymmetricMatrix b = (lhs.B == null && rhs.B == null) ? null : ((lhs.B != null && rhs.B != null) ? lhs.B.Add(rhs.B) : (lhs.B != null) ? lhs.B : rhs.B);

    return new SymmetricExpr(lhs.N, Ms, xs, b);
  }
  private evnerel.fusion.Variable[] Xs;
  /// <summary>
  /// Null means there is no constant term.
  /// </summary>
  private SymmetricMatrix B;
  private SymmetricMatrix[] Ms;
  private int N;

  /// <summary>
  /// Shows only the dimensions, not the terms.
  /// </summary>
  public override string ToString()
  {
    evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();
    sb.A("SymmetricExpr( (").A(N).A(",").A(N).A(") )");
    return sb.ToString();
  }
}
}
}
