/*
 * Evaluates a variable as an expression in which each element counted by NumInst becomes one row
 * holding a single term with coefficient 1.0.
 */
namespace evnerel{
namespace fusion
{
public class ExprFromVar: BaseExpression
  {
    private Variable X;

    public ExprFromVar(Variable x) : base(x.GetShape())
    {
      this.X = x;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
    {
      int[] shape = this.GetShape();
      long numelem = evnerel.fusion.Set.Size(shape);
      int numinst = this.X.NumInst();

      int nnz = numinst;
      // A sparsity list is needed only when fewer elements are stored than the shape holds, e.g. 4
      // of the 9 in a 3x3 shape.
      bool sparse = numelem > numinst;
      rs.Alloc_expr(shape.Length, numinst, nnz, sparse);

      int rs_ptr, rs_nidxs, rs_sp, rs_cof, rs_shape;
      rs_ptr = rs.Ptr_base;
      rs_nidxs = rs.Nidxs_base;
      rs_sp = rs.Sp_base;
      rs_cof = rs.Cof_base;
      rs_shape = rs.Shape_base;
      int[] i32 = rs.I32;
      long[] i64 = rs.I64;
      double[] f64 = rs.F64;

      for (int i = 0; i < shape.Length; ++i)
        i32[rs_shape + i] = shape[i];


      // Row i owns exactly entry i, so ptr reads 0, 1, ..., numinst.
      for (int i = 0; i < numinst + 1; ++i)
        i32[rs_ptr + i] = i;

      for (int i = 0; i < nnz; ++i)
        f64[rs_cof + i] = 1.0;


      // Inst writes into the long stack at the offsets just reserved, also filling the sparsity
      // list when there is one.
      if (sparse)
        this.X.Inst(rs_sp, i64, rs_nidxs, i64);
      else
        this.X.Inst(rs_nidxs, i64);
    }

    public override string ToString()
    {
      return new evnerel.fusion.Utils.StringBuffer()
        .A("Expr(")
        .A(this.X.ToString())
        .A(")").ToString();
    }
  }
}
}
