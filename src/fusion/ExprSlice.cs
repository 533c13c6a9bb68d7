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
      int nd = ws.Nd, nelem = ws.Nelem, ncodeatom = ws.Ncodeatom;
      bool hassp = ws.Hassp;
      int shape = ws.Shape_base, ptr = ws.Ptr_base, sp = ws.Sp_base, nidxs = ws.Nidxs_base, cof = ws.Cof_base;
      int code = ws.Code_base, codeptr = ws.Codeptr_base, cconst = ws.Cconst_base;
      int[] i32 = ws.I32;
      long[] i64 = ws.I64;
      double[] f64 = ws.F64;
      int[] rshape = GetShape();
      long rsize = Set.Size(rshape);

      // ridx[i] is the result's linear index of input element i, or -1 outside the box.
      long[] ridx = new long[nelem];
      int rnelem = 0, rnnz = 0, rncode = 0;
      for (int i = 0; i < nelem; ++i) {
        long L = hassp ? i64[sp + i] : i;
        long R = 0, rstride = 1;
        bool inside = true;
        for (int d = nd - 1; d >= 0; --d) {
          long k = L % i32[shape + d] - First[d];
          L /= i32[shape + d];
          inside = inside && k >= 0 && k < rshape[d];
          R += k * rstride;
          rstride *= rshape[d];
        }
        ridx[i] = inside ? R : -1;
        if (inside) {
          ++rnelem;
          rnnz += i32[ptr + i + 1] - i32[ptr + i];
          if (ncodeatom > 0)
            for (int t = i32[ptr + i]; t < i32[ptr + i + 1]; ++t) rncode += i32[codeptr + t + 1] - i32[codeptr + t];
        }
      }

      bool rhassp = rnelem < rsize;
      rs.Alloc_expr(nd, rnelem, rnnz, rhassp, rncode);
      int[] ri32 = rs.I32;
      long[] ri64 = rs.I64;
      double[] rf64 = rs.F64;
      for (int d = 0; d < nd; ++d) ri32[rs.Shape_base + d] = rshape[d];
      ri32[rs.Ptr_base] = 0;
      if (rncode > 0) ri32[rs.Codeptr_base] = 0;
      int ei = 0, nzi = 0, atomi = 0;
      for (int i = 0; i < nelem; ++i) {
        if (ridx[i] < 0) continue;
        for (int t = i32[ptr + i]; t < i32[ptr + i + 1]; ++t) {
          ri64[rs.Nidxs_base + nzi] = i64[nidxs + t];
          rf64[rs.Cof_base + nzi] = f64[cof + t];
          if (rncode > 0) {
            for (int j = i32[codeptr + t]; j < i32[codeptr + t + 1]; ++j) {
              ri32[rs.Code_base + atomi] = i32[code + j];
              rf64[rs.Cconst_base + atomi] = f64[cconst + j];
              ++atomi;
            }
            ri32[rs.Codeptr_base + nzi + 1] = atomi;
          }
          ++nzi;
        }
        if (rhassp) ri64[rs.Sp_base + ei] = ridx[i];
        ri32[rs.Ptr_base + ei + 1] = nzi;
        ++ei;
      }
    }

    public override string ToString() {
      evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();
      sb.A("ExprSlice(").A(Expr.ToString()).A(",").A(First).A(",").A(Last).A(")");
      return sb.ToString();
    }
  }
}
