namespace evnerel.fusion {
  /// <summary>
  /// The sub-array [first[d],last[d]) of each dimension d; the result keeps the number of
  /// dimensions. Elements keep their terms and code; their order is kept, since row-major order
  /// inside the box follows row-major order of the whole.
  /// </summary>
  public class ExprSlice : BaseExpression {
    private Expression Expr;
    private int[] First;
    private int[] Last;

    public ExprSlice(Expression expr, int[] first, int[] last) : base(SliceShape(expr.GetShape(), first, last)) {
      Expr = expr;
      First = evnerel.fusion.Utils.Tools.Arraycopy(first);
      Last = evnerel.fusion.Utils.Tools.Arraycopy(last);
    }

    private static int[] SliceShape(int[] shape, int[] first, int[] last) {
      if (first.Length != last.Length || first.Length != shape.Length)
        throw new DimensionError("Invalid index dimension");
      int[] r = new int[shape.Length];
      for (int d = 0; d < shape.Length; ++d) {
        if (first[d] < 0 || first[d] > last[d] || last[d] > shape[d])
          throw new IndexError("Invalid index");
        r[d] = last[d] - first[d];
      }
      return r;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
      Expr.Eval(ws, rs, xs);
      ws.Pop_expr();
      int nd = ws.Nd, nelem = ws.Nelem;
      int shape = ws.Shape_base, sp = ws.Sp_base;
      int[] i32 = ws.I32;
      long[] i64 = ws.I64;
      int[] rshape = GetShape();

      // src lists the input elements inside the box, in order, and rsp their result linear index.
      System.Collections.Generic.List<int> src = new System.Collections.Generic.List<int>();
      System.Collections.Generic.List<long> rsp = new System.Collections.Generic.List<long>();
      for (int i = 0; i < nelem; ++i) {
        long L = ws.Hassp ? i64[sp + i] : i;
        long R = 0, rstride = 1;
        bool inside = true;
        for (int d = nd - 1; d >= 0; --d) {
          long k = L % i32[shape + d] - First[d];
          L /= i32[shape + d];
          inside = inside && k >= 0 && k < rshape[d];
          R += k * rstride;
          rstride *= rshape[d];
        }
        if (inside) {
          src.Add(i);
          rsp.Add(R);
        }
      }
      ExprPick.Put_elements(rs, ws, rshape, src.ToArray(), rsp.ToArray());
    }

    public override string ToString() {
      evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();
      sb.A("ExprSlice(").A(Expr.ToString()).A(",").A(First).A(",").A(Last).A(")");
      return sb.ToString();
    }
  }
}
