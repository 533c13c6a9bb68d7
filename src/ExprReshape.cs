/*
 * Gives an expression a new shape of the same total size by rewriting only the shape part of its
 * header on the work stack.
 */
namespace evnerel{
namespace fusion
{
public class ExprReshape: BaseExpression
{
  Expression E;

  /// <summary>
  /// The shape is copied, so later changes to the caller's array leave this expression alone; a
  /// size mismatch is rejected here.
  /// </summary>
  public ExprReshape(int[] shape, Expression e) : base(evnerel.fusion.Utils.Tools.Arraycopy(shape))
  {
    e.GetSize();
    if (evnerel.fusion.Set.Size(shape) != e.GetSize())
    {
      throw new evnerel.fusion.LengthError("Cannot reshape to mismatching shape");
    }
    this.E = e;
  }

  public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
  {
    int[] shape = this.GetShape();

    this.E.Eval(rs, ws, xs);
    rs.Peek_expr();

    // Only nd and the dimensions are popped, their product kept as a long; the rest of the child's
    // block stays beneath them.
    int nd = rs.Popi32();
    long numelem = 1;
    for (int i = 0; i < nd; ++i)
      numelem *= rs.Popi32();

    if (numelem != this.GetSize())
    {
      throw new evnerel.fusion.DimensionError("The two shapes have different sizes");
    }

    // Dimensions go back lowest index first with nd last, as in Alloc_expr, so reshaping (2,3) to
    // (6) pops 2, 3, 2 and pushes 6, 1.
    for (int i = 0; i < shape.Length; ++i)
      rs.Pushi32(shape[i]);

    rs.Pushi32(shape.Length);
  }

  public override string ToString()
  {
    evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer()
      .A("ExprReshape((");
    if (this.GetND() > 0)
    {
      sb.A(this.GetDim(0));
      for (int i = 1; i < this.GetND(); ++i)
        sb.A(",").A(this.GetDim(i));
    }
    sb.A("),").A(this.E.ToString()).A(")");

    return sb.ToString();
  }
}
}
}
