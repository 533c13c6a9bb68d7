namespace evnerel.fusion {
  /// <summary>
  /// Merges the terms of each element that share a native index, and orders each element's
  /// terms by ascending index (semidefinite terms, which are negative, come first). Elements,
  /// shape and sparsity are kept as they are, including elements left empty.
  /// Without code, merged coefficients are summed and zero sums are dropped. With code, each
  /// term's value is its coefficient plus its code value, so merged terms sum their coefficients
  /// and chain their code with ADD atoms (c1 c2 ADD c3 ADD ...); no coded term is dropped.
  /// </summary>
  public class ExprCompress : BaseExpression {
    private Expression Expr;

    public ExprCompress(Expression expr) : base(expr.GetShape()) {
      Expr = expr;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
      Expr.Eval(ws, rs, xs);
      ws.Pop_expr();
      int nd = ws.Nd, nelem = ws.Nelem, nnz = ws.Nnz, ncodeatom = ws.Ncodeatom;
      bool hassp = ws.Hassp;
      int shape = ws.Shape_base, ptr = ws.Ptr_base, sp = ws.Sp_base, nidxs = ws.Nidxs_base, cof = ws.Cof_base;
      int code = ws.Code_base, codeptr = ws.Codeptr_base, cconst = ws.Cconst_base;
      int[] i32 = ws.I32;
      long[] i64 = ws.I64;
      double[] f64 = ws.F64;
      bool coded = ncodeatom > 0;

      // perm holds the term positions of each element sorted by (index, position).
      int perm = xs.Alloci32(nnz);
      int[] xi32 = xs.I32;
      System.Collections.Generic.IComparer<int> cmp = System.Collections.Generic.Comparer<int>.Create((a, b) => {
        int c = i64[nidxs + a].CompareTo(i64[nidxs + b]);
        return c != 0 ? c : a.CompareTo(b);
      });
      for (int i = 0; i < nelem; ++i) {
        int b = i32[ptr + i], e = i32[ptr + i + 1];
        for (int k = b; k < e; ++k) xi32[perm + k] = k;
        System.Array.Sort(xi32, perm + b, e - b, cmp);
      }

      // Pass 0 counts the result's terms and atoms; pass 1 writes them.
      int rnnz = 0, rncode = 0;
      int[] ri32 = null; long[] ri64 = null; double[] rf64 = null;
      int rptr = 0, rnidxs = 0, rcof = 0, rcode = 0, rcodeptr = 0, rcconst = 0;
      for (int pass = 0; pass < 2; ++pass) {
        if (pass == 1) {
          rs.Alloc_expr(nd, nelem, rnnz, hassp, rncode);
          ri32 = rs.I32; ri64 = rs.I64; rf64 = rs.F64;
          rptr = rs.Ptr_base; rnidxs = rs.Nidxs_base; rcof = rs.Cof_base;
          rcode = rs.Code_base; rcodeptr = rs.Codeptr_base; rcconst = rs.Cconst_base;
          for (int i = 0; i < nd; ++i) ri32[rs.Shape_base + i] = i32[shape + i];
          if (hassp)
            for (int i = 0; i < nelem; ++i) ri64[rs.Sp_base + i] = i64[sp + i];
          ri32[rptr] = 0;
          if (rncode > 0) ri32[rcodeptr] = 0;
        }
        int nzi = 0, atomi = 0;
        for (int i = 0; i < nelem; ++i) {
          int k = i32[ptr + i], e = i32[ptr + i + 1];
          while (k < e) {
            long nidx = i64[nidxs + xi32[perm + k]];
            double sum = 0.0;
            int ncodedterm = 0;
            for (; k < e && i64[nidxs + xi32[perm + k]] == nidx; ++k) {
              int t = xi32[perm + k];
              sum += f64[cof + t];
              if (coded && i32[codeptr + t] < i32[codeptr + t + 1]) {
                if (pass == 1) {
                  for (int j = i32[codeptr + t]; j < i32[codeptr + t + 1]; ++j) {
                    ri32[rcode + atomi] = i32[code + j];
                    rf64[rcconst + atomi] = f64[cconst + j];
                    ++atomi;
                  }
                  // From the second coded term on, an ADD joins it to the ones before.
                  if (ncodedterm > 0) {
                    ri32[rcode + atomi] = BinCodeEnv.ADD;
                    rf64[rcconst + atomi] = 0.0;
                    ++atomi;
                  }
                }
                else
                  atomi += i32[codeptr + t + 1] - i32[codeptr + t] + (ncodedterm > 0 ? 1 : 0);
                ++ncodedterm;
              }
            }
            if (coded || sum != 0.0) {
              if (pass == 1) {
                ri64[rnidxs + nzi] = nidx;
                rf64[rcof + nzi] = sum;
                if (rncode > 0) ri32[rcodeptr + nzi + 1] = atomi;
              }
              ++nzi;
            }
          }
          if (pass == 1) ri32[rptr + i + 1] = nzi;
        }
        rnnz = nzi; rncode = atomi;
      }

      xs.Popi32(nnz);
    }

    public override string ToString() {
      return new evnerel.fusion.Utils.StringBuffer().A("ExprCompress(").A(Expr.ToString()).A(")").ToString();
    }
  }
}
