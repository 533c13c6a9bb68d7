namespace evnerel.fusion {
  /// <summary>
  /// Picks elements by multi-index: row r of indexrows is an index into the operand, and element
  /// r of the one-dimensional result is that element, with its terms and code. An index the
  /// operand does not store (sparse operand) gives a missing result element.
  /// </summary>
  public class ExprPick : BaseExpression {
    private Expression Expr;
    private long[] Idx;   // linear index into the operand of each picked row

    public ExprPick(Expression expr, int[,] indexrows) : base(new int[] { indexrows.GetLength(0) }) {
      Expr = expr;
      int[] shape = expr.GetShape();
      int n = indexrows.GetLength(0);
      if (indexrows.GetLength(1) != shape.Length)
        throw new DimensionError("Index has incorrect dimension");
      Idx = new long[n];
      for (int r = 0; r < n; ++r) {
        long L = 0;
        for (int d = 0; d < shape.Length; ++d) {
          if (indexrows[r, d] < 0 || indexrows[r, d] >= shape[d])
            throw new IndexError("Index out of bounds");
          L = L * shape[d] + indexrows[r, d];
        }
        Idx[r] = L;
      }
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
      Expr.Eval(ws, rs, xs);
      ws.Pop_expr();
      int nelem = ws.Nelem, sp = ws.Sp_base;
      long[] i64 = ws.I64;
      int n = Idx.Length;

      // src lists the operand elements picked by the rows in rsp; an index a sparse operand does
      // not store is left out. A sparse operand's sp ascends, so it is found by bisection.
      System.Collections.Generic.List<int> src = new System.Collections.Generic.List<int>();
      System.Collections.Generic.List<long> rsp = new System.Collections.Generic.List<long>();
      for (int r = 0; r < n; ++r) {
        int e = (int)Idx[r];
        if (ws.Hassp) {
          int lo = 0, hi = nelem;
          while (lo < hi) {
            int mid = (lo + hi) / 2;
            if (i64[sp + mid] < Idx[r]) lo = mid + 1; else hi = mid;
          }
          e = (lo < nelem && i64[sp + lo] == Idx[r]) ? lo : -1;
        }
        if (e >= 0) {
          src.Add(e);
          rsp.Add(r);
        }
      }
      Put_elements(rs, ws, new int[] { n }, src.ToArray(), rsp.ToArray());
    }

    /// <summary>
    /// Writes to rs the elements src[k] of the operand block just popped from ws, as the result
    /// elements with linear index rsp[k], with their terms and code. The result is sparse when it
    /// has fewer elements than rshape holds.
    /// </summary>
    internal static void Put_elements(WorkStack rs, WorkStack ws, int[] rshape, int[] src, long[] rsp) {
      int ptr = ws.Ptr_base, nidxs = ws.Nidxs_base, cof = ws.Cof_base;
      int code = ws.Code_base, codeptr = ws.Codeptr_base, cconst = ws.Cconst_base;
      int[] i32 = ws.I32;
      long[] i64 = ws.I64;
      double[] f64 = ws.F64;
      bool coded = ws.Ncodeatom > 0;
      int rnnz = 0, rncode = 0;
      foreach (int e in src) {
        rnnz += i32[ptr + e + 1] - i32[ptr + e];
        if (coded)
          for (int t = i32[ptr + e]; t < i32[ptr + e + 1]; ++t) rncode += i32[codeptr + t + 1] - i32[codeptr + t];
      }

      bool rhassp = src.Length < Set.Size(rshape);
      rs.Alloc_expr(rshape.Length, src.Length, rnnz, rhassp, rncode);
      int[] ri32 = rs.I32;
      long[] ri64 = rs.I64;
      double[] rf64 = rs.F64;
      for (int d = 0; d < rshape.Length; ++d) ri32[rs.Shape_base + d] = rshape[d];
      ri32[rs.Ptr_base] = 0;
      if (rncode > 0) ri32[rs.Codeptr_base] = 0;
      int nzi = 0, atomi = 0;
      for (int k = 0; k < src.Length; ++k) {
        int e = src[k];
        for (int t = i32[ptr + e]; t < i32[ptr + e + 1]; ++t) {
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
        if (rhassp) ri64[rs.Sp_base + k] = rsp[k];
        ri32[rs.Ptr_base + k + 1] = nzi;
      }
    }

    public override string ToString() {
      return new evnerel.fusion.Utils.StringBuffer().A("ExprPick(").A(Expr.ToString()).A(")").ToString();
    }
  }
}
