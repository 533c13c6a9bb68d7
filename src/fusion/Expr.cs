namespace evnerel.fusion {
  /// <summary>
  /// Expression factories.
  /// </summary>
  public class Expr {
    /// <summary>
    /// The constant c as a scalar expression: one term with coefficient c on native variable 0,
    /// which Model fixes at 1.0.
    /// </summary>
    public static Expression ConstTerm(double c) { return new ConstTermExpr(c); }

    private class ConstTermExpr : BaseExpression {
      private double C;

      public ConstTermExpr(double c) : base(new int[0]) { C = c; }

      public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
        rs.Alloc_expr(0, 1, 1, false);
        rs.I32[rs.Ptr_base] = 0;
        rs.I32[rs.Ptr_base + 1] = 1;
        rs.I64[rs.Nidxs_base] = 0;
        rs.F64[rs.Cof_base] = C;
      }

      public override string ToString() {
        return new evnerel.fusion.Utils.StringBuffer().A("ConstTerm(").A(C).A(")").ToString();
      }
    }
  }
}
