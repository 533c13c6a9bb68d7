namespace evnerel.fusion {
  /// <summary>
  /// A domain of the form lb &lt;= x &lt;= ub. A scalable domain holds one bound pair that applies
  /// to every element; otherwise Lb and Ub hold one bound per element. Empty is set when they are
  /// empty per-element arrays.
  /// </summary>
  public class RangeDomain {
    public double[] Lb;
    public double[] Ub;
    public bool Scalable;
    public bool Empty;
    public bool Cardinal_flag;
    public int[] Shape;
    public int[,] Sparsity;

    public RangeDomain(double[] lb, double[] ub, bool scalable) {
      Lb = lb;
      Ub = ub;
      Scalable = scalable;
      Empty = !scalable && lb.Length == 0;
    }

    public RangeDomain WithShape(params int[] shape) { Shape = shape; return this; }
    /// <summary>
    /// Restricts the domain to the listed elements, one row of indexes per element.
    /// </summary>
    public RangeDomain Sparse(int[,] sparsity) { Sparsity = sparsity; return this; }
    public RangeDomain Integral() { Cardinal_flag = true; return this; }
  }
}
