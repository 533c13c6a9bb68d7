/*
 * Scales an expression by a constant C while keeping its structure. The shape, sparsity pattern,
 * element pointers and variable indices are copied unchanged, and each coefficient is multiplied
 * by C. When the operand carries code atoms, each term's code is copied and followed by CONST C
 * and MUL. No term is dropped, not even when C is zero.
 */
namespace evnerel
{
  namespace fusion
  {
    /**<summary>Multiplies each element of an expression by a constant</summary>*/

    public class ExprMulScalarConst : BaseExpression
    {
      private Expression Expr;
      private double     C;

      /**<summary>: The constructor</summary>*/

      public ExprMulScalarConst(double c, Expression expr) : base(expr.GetShape())
      {
        C = c;
        Expr = expr;
      }

      /**<summary>: Eval()</summary>*/

      public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
      {
        // The operand is evaluated onto ws, and its popped header gives the counts and offsets
        // read below.
        Expr.Eval(ws,rs,xs);
        ws.Pop_expr();
        int[] narr = ws.I32;
        long[] ntparr = ws.I64;
        double[] op   = ws.F64;

        int nd,nelem, nnz, ncodeatom;
        bool hassp;
        int ptr,code,cconst,codeptr;
        int shape, sp, nidxs, cof;
        
        nd    = ws.Nd;
        nelem = ws.Nelem;
        nnz   = ws.Nnz;
        hassp = ws.Hassp;
        ncodeatom = ws.Ncodeatom;
        ptr    = ws.Ptr_base;
        code   = ws.Code_base;
        cconst = ws.Cconst_base;
        codeptr = ws.Codeptr_base;
        shape = ws.Shape_base;
        sp    = ws.Sp_base;
        nidxs = ws.Nidxs_base;
        cof   = ws.Cof_base;

        // Each of the nnz terms gains two code atoms. Example: nnz = 3 with 5 existing atoms gives
        // 5 + 2*3 = 11.
        int new_ncode = ncodeatom == 0 ? 0 : ncodeatom+2*nnz;

        // The result is allocated with the operand's own dimensions, element count, term count and
        // sparsity flag.
        rs.Alloc_expr(nd,nelem,nnz,hassp,new_ncode);

        long[] ntpr = rs.I64;
        double[] opr = rs.F64;
        int[]  nar = rs.I32;

        int ptr_i   = rs.Ptr_base; 
        int nidxs_i = rs.Nidxs_base; 
        int cof_i   = rs.Cof_base  ;
        int code_i   = rs.Code_base  ;
        int codeptr_i = rs.Codeptr_base;
        int cconst_i = rs.Cconst_base;
        int shape_i     = rs.Shape_base;
        int sp_i    = rs.Sp_base;
        
        /* Do the data copy */

        for (int i = 0, e = nelem+1; i < e; ++i)
          nar[ptr_i+i] = narr[ptr+i];
        for (int i = 0, e = nnz; i < e; ++i)
        {
          ntpr[nidxs_i+i] = ntparr[nidxs+i];
          opr[cof_i+i] = op[cof+i] * C;
        }
        // A sparsity pattern exists only for a sparse operand, and then it is copied as it is.
        if (hassp)
          for (int i = 0, e = nelem; i < e; ++i)
            ntpr[sp_i+i] = ntparr[sp+i];
        
        for (int i = 0, e = nd; i < e; ++i)
          nar[shape_i+i] = narr[shape+i];
        

        /* Do the code */
        
        if (ncodeatom > 0)
        {
          // codeptr starts at zero, and entry i+1 holds the end of term i's code.
          nar[codeptr_i] = 0;
          int terms_ptr  = 0;
          for (int i = 0, e = nnz; i < e;++i)
          {
            for (int j = narr[codeptr+i]; j < narr[codeptr+i+1]; ++j)
            {
              nar[code_i+terms_ptr]   = narr[code+j];
              opr[cconst_i+terms_ptr]  = op[cconst+j];
              ++terms_ptr;
            }
            nar[code_i+terms_ptr]   = (int)Opcode.CONST;
            opr[cconst_i+terms_ptr]   = C;
            ++terms_ptr;
            nar[code_i+terms_ptr]   = (int)Opcode.MUL;
            ++terms_ptr;
            nar[codeptr_i+i+1]      = terms_ptr;
          }
        }
      }


      public override string ToString ()
      {
        return "ExprMulScalarConst()";
      }
    }
  }
}
