/*
 * Computes the inner product of an expression with a sparse coefficient vector, producing a
 * zero-dimensional expression with one element. The constructors turn the coefficient positions
 * into linear row-major indices into the operand. They also require those indices to be strictly
 * increasing and below the operand's size. Eval evaluates the operand onto ws and picks the
 * elements whose linear index appears in Vsub. It then copies all their nonzeros into the single
 * result element, each scaled by the matching coefficient. When the operand carries code atoms,
 * each copied nonzero's code is extended to multiply by that coefficient.
 */
using evnerel.fusion.Utils;

namespace evnerel.fusion
{
  public class ExprInner : BaseExpression
  {
    /// <summary>
    /// Vcof[k] is the coefficient for the operand element whose linear index is Vsub[k]; the
    /// constructor requires both arrays to have the same length.
    /// </summary>
    private double[] Vcof;
    private long[] Vsub;
    private Expression Expr;

    /// <summary>
    /// Strict increase is required because Eval merges Vsub against the operand's sorted sparsity
    /// indices with two forward-moving pointers. An empty vsub passes every check and yields a
    /// result with no nonzeros.
    /// </summary>
    public ExprInner(Expression expr, long[] vsub, double[] vcof)
        : base(new int[0])
    {
      this.Expr = expr;
      this.Vsub = vsub;
      this.Vcof = vcof;

      if (vsub.Length != vcof.Length)
        throw new LengthError("Mismatching lengths of vcof and vsub");

      int[] shape = expr.GetShape();

      // Need to check if vsub vs expr.shape is legal
      long maxsize = Set.Size(shape);
      bool notstrict = false;
      bool outofbounds = false;

      for (int i = 1; i < vsub.Length; ++i)
        if (vsub[i] <= vsub[i - 1])
          notstrict = true;

      // Only the first and last entries are tested: once strict order holds, they bound every
      // other entry.
      if (vsub.Length > 0)
        if (vsub[0] < 0 || vsub[vsub.Length - 1] >= maxsize)
          outofbounds = true;

      if (notstrict)
        throw new IndexError("Unordered coefficcient subscripts");
      if (outofbounds)
        throw new IndexError("Coefficient subscript out of bounds");

    }

    /// <summary>
    /// Dense-vector form, where coefficient k pairs with element k. The chained constructor runs
    /// first, so its index checks happen before this check that the operand has shape
    /// [vcof2.Length].
    /// </summary>
    public ExprInner(Expression expr2, double[] vcof2)
        : this(expr2, Range(vcof2.Length), vcof2)
    {
      int[] shape = expr2.GetShape();
      if (shape.Length != 1 || shape[0] != vcof2.Length)
        throw new DimensionError("Mismatching dimensions of operands");
    }

    /// <summary>
    /// Each row of vsub3 is a multi-index into expr3's shape; Convert flattens the rows before the
    /// common checks run.
    /// </summary>
    public ExprInner(Expression expr3, int[,] vsub3, double[] vcof3)
        : this(expr3, Convert(expr3.GetShape(), vsub3), vcof3) { }

    /// <summary>
    /// The operand is evaluated with ws and rs swapped so that its result lands on ws, and Pop_expr
    /// then exposes its layout through ws's properties. A first pass counts result nonzeros and
    /// code atoms to size the allocation, and a second pass fills the result.
    /// </summary>
    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
    {
      this.Expr.Eval(ws, rs, xs);

      ws.Pop_expr();

      int nd = ws.Nd;
      int nelem = ws.Nelem;
      int nnz = ws.Nnz;
      int ncodeatom = ws.Ncodeatom;
      bool hassp = ws.Hassp;

      int shape_base = ws.Shape_base;
      int ptr_base = ws.Ptr_base;
      int nidxs_base = ws.Nidxs_base;
      int sp_base = ws.Sp_base;
      int cof_base = ws.Cof_base;
      int code_base = ws.Code_base;
      int codeptr_base = ws.Codeptr_base;
      int cconst_base = ws.Cconst_base;

      int[] ws_i32 = ws.I32;
      long[] ws_i64 = ws.I64;
      double[] ws_f64 = ws.F64;

      // Compute resulting sparsity
      int rnnz = 0, rncode = 0;

      if (hassp)
      {
        // The sparse operand's sp entries are the sorted linear indices of its nelem present
        // elements, so a merge with Vsub finds the common ones. Example: sp = [1,4,7] and Vsub =
        // [4,7,9]. p skips 1, matches at 4 and 7, then runs out, so two elements are selected.
        // Requested indices that are absent simply contribute nothing.
        for (int p = 0, q = 0; q < Vsub.Length && p < nelem; )
          if (ws_i64[sp_base + p] < this.Vsub[q])
            p += 1;
          else if (ws_i64[sp_base + p] > this.Vsub[q])
            q += 1;
          else
          {
            // Element p's nonzeros occupy ptr[p]..ptr[p+1], and those nonzeros' code atoms run
            // from codeptr[ptr[p]] to codeptr[ptr[p+1]].
            rnnz += ws_i32[ptr_base + p + 1] - ws_i32[ptr_base + p];
            if (ncodeatom > 0)
              rncode += ws_i32[codeptr_base + ws_i32[ptr_base + p + 1]] - ws_i32[codeptr_base + ws_i32[ptr_base + p]];
            q += 1;
            p += 1;
          }
      }
      else
      {
        // A dense operand stores every element, so each Vsub entry indexes ptr directly.
        for (int p = 0; p < Vsub.Length; ++p)
        {
          rnnz += ws_i32[ptr_base + Vsub[p] + 1] - ws_i32[ptr_base + Vsub[p]];
          if (ncodeatom > 0)
            rncode += ws_i32[codeptr_base + ws_i32[ptr_base + Vsub[p] + 1]] - ws_i32[codeptr_base + ws_i32[ptr_base + Vsub[p]]];
        }
      }

      // Each copied nonzero gains two extra code atoms, CONST and MUL, for its scaling. For
      // example, 3 selected nonzeros with 5 atoms give 5 + 6 = 11.
      int rncodeatom = ncodeatom > 0 ? rncode + 2 * rnnz : 0;
      // Zero dimensions, one element and no sparsity pattern: every selected nonzero becomes a
      // term of that single element.
      rs.Alloc_expr(0, 1, rnnz, false, rncodeatom);

      int result_ptr_base = rs.Ptr_base;
      int result_nidxs_base = rs.Nidxs_base;
      int result_cof_base = rs.Cof_base;
      int result_code_base = rs.Code_base;
      int result_codeptr_base = rs.Codeptr_base;
      int result_cconst_base = rs.Cconst_base;

      int[] rs_i32 = rs.I32;
      long[] rs_i64 = rs.I64;
      double[] rs_f64 = rs.F64;

      rs_i32[result_ptr_base] = 0;
      rs_i32[result_ptr_base + 1] = rnnz;
      if (rncodeatom > 0)
        rs_i32[result_codeptr_base] = 0;

      int ptr = 0;
      int ptr2 = 0;

      // Compute the sparsity pattern, coefficients and indexes
      if (hassp)
      {
        for (int p = 0, q = 0; q < this.Vsub.Length && p < nelem; )
          if (ws_i64[sp_base + p] < Vsub[q]) p += 1;
          else if (ws_i64[sp_base + p] > Vsub[q]) q += 1;
          else
          {
            int ptrb = ws_i32[ptr_base + p];
            int ptre = ws_i32[ptr_base + p + 1];
            for (int i = ptrb; i < ptre; ++i)
            {
              rs_i64[result_nidxs_base + ptr] = ws_i64[nidxs_base + i];
              // Vcof[q] belongs to the Vsub entry just matched, so each copied term is scaled by
              // its own coefficient.
              rs_f64[result_cof_base + ptr] = this.Vcof[q] * ws_f64[cof_base + i];
              if (rncodeatom > 0)
              {
                for (int j = ws_i32[codeptr_base + i], je = ws_i32[codeptr_base + i + 1]; j < je; ++j)
                {
                  rs_i32[result_code_base + ptr2] = ws_i32[code_base + j];
                  rs_f64[result_cconst_base + ptr2] = ws_f64[cconst_base + j];
                  ++ptr2;
                }
                // After the nonzero's own atoms, CONST Vcof[q] and MUL are appended so that its
                // code ends by multiplying by the coefficient, mirroring the scaled cof value.
                rs_i32[result_code_base + ptr2] = (int)Opcode.CONST;
                rs_f64[result_cconst_base + ptr2++] = this.Vcof[q];
                rs_i32[result_code_base + ptr2] = (int)Opcode.MUL;
                ++ptr2;
                // Entry ptr+1 marks where nonzero ptr's atoms end; entry 0 was set to 0 before the
                // loop.
                rs_i32[result_codeptr_base + ptr + 1] = ptr2;
              }
              ++ptr;
            }
            q += 1;
            p += 1;
          }
      }
      else
      {
        //
        // Everything present; just go in blocks
        for (int q = 0; q < this.Vsub.Length; ++q)
        {
          int b = ws_i32[ptr_base + Vsub[q]], e = ws_i32[ptr_base + Vsub[q] + 1];

          for (int i = b; i < e; ++i)
          {
            rs_i64[result_nidxs_base + ptr] = ws_i64[nidxs_base + i];
            rs_f64[result_cof_base + ptr] = this.Vcof[q] * ws_f64[cof_base + i];
            if (rncodeatom > 0)
            {
              for (int j = ws_i32[codeptr_base + i], je = ws_i32[codeptr_base + i + 1]; j < je; ++j)
              {
                rs_i32[result_code_base + ptr2] = ws_i32[code_base + j];
                rs_f64[result_cconst_base + ptr2] = ws_f64[cconst_base + j];
                ++ptr2;
              }
              rs_i32[result_code_base + ptr2] = (int)Opcode.CONST;
              rs_f64[result_cconst_base + ptr2++] = this.Vcof[q];
              rs_i32[result_code_base + ptr2] = (int)Opcode.MUL;
              ++ptr2;
              rs_i32[result_codeptr_base + ptr + 1] = ptr2;
            }
            ++ptr;
          }
        }
      }
    }

    /// <summary>
    /// Returns 0..n-1 as longs; a negative n gives an empty array.
    /// </summary>
    private static long[] Range(int n)
    {
      long[] ret = new long[n > 0 ? n : 0];
      for (int i = 0; i < n; ++i)
        ret[i] = i;
      return ret;
    }

    /// <summary>
    /// Uses row-major strides with the last dimension fastest. Example: shape [3,4] gives strides
    /// [4,1], so row (2,1) maps to 9. Individual subscripts are not checked here; only the
    /// resulting linear index is bounds-checked by the main constructor.
    /// </summary>
    private static long[] Convert(int[] shape, int[,] vsub)
    {
      int nd = shape.Length;
      long[] strides = new long[nd];

      strides[nd - 1] = 1L;
      for (int i = 1, n = nd; i < n; ++i)
        strides[nd - 1 - i] = strides[nd - i] * shape[nd - i];

      long[] tmp = new long[vsub.GetLength(0)];

      for (int i = 0, n = vsub.GetLength(0); i < n; ++i)
        for (int j = 0, nd2 = nd; j < nd2; ++j)
          tmp[i] += strides[j] * vsub[i, j];

      return tmp;
    }

    public override string ToString()
    {
      return "ExprInner()";
    }

  }
}
