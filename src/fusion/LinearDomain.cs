namespace evnerel.fusion {
  /// <summary>
  /// A domain of the form x free, x &lt;= b, x &gt;= b or x = b. A scalable domain holds one bound
  /// that applies to every element; otherwise Bnd holds one bound per element. Empty is set when
  /// Bnd is an empty per-element array.
  /// </summary>
  public class LinearDomain {
    public RelationKey Key;
    public double[] Bnd;
    public bool Scalable;
    public bool Empty;
    public bool Cardinal_flag;
    public int[] Shape;
    public int[,] Sparsity;

    public LinearDomain(RelationKey key, double[] bnd, bool scalable) {
      Key = key;
      Bnd = bnd;
      Scalable = scalable;
      Empty = bnd != null && !scalable && bnd.Length == 0;
    }

    public LinearDomain WithShape(params int[] shape) { Shape = shape; return this; }
    /// <summary>
    /// Restricts the domain to the listed elements, one row of indexes per element.
    /// </summary>
    public LinearDomain Sparse(int[,] sparsity) { Sparsity = sparsity; return this; }
    public LinearDomain Integral() { Cardinal_flag = true; return this; }
  }
}
