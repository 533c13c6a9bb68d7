/*
 * Turns a sparse child result on the work stack into a dense one-dimensional block of just its
 * stored elements; a dense child result passes through unchanged.
 */
namespace evnerel{
namespace fusion
{
public class ExprCondense: BaseExpression
  {
    private Expression Expr;

    public ExprCondense(Expression expr) : base(expr.GetShape())
    {
      this.Expr = expr;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
    {
      this.Expr.Eval(rs, ws, xs);
      rs.Peek_expr();
      if (rs.Hassp)
      {
        int nd = rs.Popi32();
        rs.Popi32(nd); //# shape
        int nelem = rs.Popi32();
        int nnz = rs.Popi32();
        rs.Popi32(); //# hassp
        rs.Popi64(nelem); //# sp

        // The new header is pushed in Alloc_expr order over the kept ncodeatom count: no sparsity,
        // the same nnz, nelem elements, shape (nelem) and one dimension, so 3 stored entries of a
        // 10x10 block become shape (3).
        rs.Pushi32(0);
        rs.Pushi32(nnz);
        rs.Pushi32(nelem);
        rs.Pushi32(nelem);
        rs.Pushi32(1);
        rs.Peek_expr();
      }
    }

    public override string ToString()
    {
      return new evnerel.fusion.Utils.StringBuffer()
        .A("ExprCondense(")
        .A(this.Expr.ToString())
        .A(")").ToString();
    }
  }
}
}
