/*
 * Builds the diagonal of the product X·M as a one-dimensional expression of length mdim1. X is a
 * two-dimensional operand of shape mdim1×mdim0, and M is a constant sparse mdim0×mdim1 matrix
 * given as row-major sorted triplets. Result element j gathers, for every stored M[i,j], the terms
 * of X[j,i] scaled by M[i,j]. The result is indexed by M's column, but M is stored by row, so Eval
 * first counting-sorts the M entries by column into xs scratch. It then counts the sizes,
 * allocates on rs, and fills the result in a second pass that walks the same order. Validate
 * checks shapes and ordering before the constructor stores the arrays.
 */
namespace evnerel
{
  namespace fusion
  {

    /**<summary>Multiplies an expression on the right by a const matrix represented as diagonal.</summary>*/
    public class ExprMulDiagRight : BaseExpression
    {
      private Expression Expr;
      private double[] Mval;
      private int[] Msubj;
      private int[] Msubi;
      private int Mdim1;
      private int Mdim0;

      /**<summary>Protected (validated) constructor</summary>
       */

      protected internal ExprMulDiagRight(int mdim0, int mdim1,
                                          int[] msubi, int[] msubj, double[] mval,
                                          Expression expr, int validated)
        : base( new int[]{mdim1} )
      {
        // The last parameter is never read; the public constructor passes Validate's result in it.
        // The arrays are stored by reference.
        Mdim0 = mdim0;
        Mdim1 = mdim1;
        Msubi = msubi;
        Msubj = msubj;
        Mval  = mval;
        Expr = expr;
      }


      /**
       * <summary>Create a ExprMulDiagRight based on a multiplication of an expression and matrix represented as diagonal</summary>
       * <param name="mdim0">Number of rows in multiplier</param>
       * <param name="mdim1">Number of columns in multiplier</param>
       * <param name="msubi">Sparsity pattern for multiplier</param>
       * <param name="msubj">Sparsity pattern for multiplier</param>
       * <param name="mval">Values of multiplier</param>
       * <param name="expr">Operand</param>
       */

      public ExprMulDiagRight(int mdim0, int mdim1,
                              int[] msubi, int[] msubj, double[] mval,
                              Expression expr)
        : this ( mdim0,mdim1, msubi,msubj,mval, expr,
                 Validate(mdim0,mdim1, msubi,msubj,mval, expr) )
      {}


      /**<summary>: Eval()</summary>*/

      public override void Eval( WorkStack rs, WorkStack ws, WorkStack xs )
      {
        Expr.Eval(ws,rs,xs); /* Result on non-user stack ws */
        // After Pop_expr, the ws counts, flags and *_base offsets read below describe the
        // evaluated operand.
        ws.Pop_expr();

        int nd,        nelem, nnz,ncodeatom;
        bool hassp;
        int shape_base,ptr_base,sp_base,nidxs_base,  cof_base, codeptr_base, code_base, cconst_base;
        int[] ntArr;
        long[] ntpArr;

        nd    = ws.Nd;
        nelem = ws.Nelem;
        nnz   = ws.Nnz;
        hassp = ws.Hassp;
        ncodeatom = ws.Ncodeatom;

        shape_base   = ws.Shape_base;
        ptr_base     = ws.Ptr_base;
        sp_base      = ws.Sp_base;
        nidxs_base   = ws.Nidxs_base;
        cof_base     = ws.Cof_base;
        codeptr_base = ws.Codeptr_base;
        code_base    = ws.Code_base;
        cconst_base  = ws.Cconst_base;

        ntArr   = ws.I32;
        ntpArr  = ws.I64;
        double[] op = ws.F64;

        // X(r,c) has linear index r*op_dim1 + c. After validation, op_dim0 equals Mdim1 and
        // op_dim1 equals Mdim0.
        int op_dim0 = ntArr[shape_base+0], op_dim1 = ntArr[shape_base+1];
        int m_nnz = Mval.Length; // number of non-zeros in the matrix

        /* sort diagonal for row-wise access */
        int _marr = xs.Alloci32(m_nnz);
        // _marr will hold the M entry indices ordered by column, and _mv the start of each column
        // within _marr.
        int _mv   = xs.Alloci32(Mdim1+1);

        int[] narr = xs.I32;

        for (int i = 0, e = Mdim1+1; i < e; ++i)
          narr[_mv+i] = 0;
        // Counts go one slot to the right, so the prefix sum yields column starts.
        for (int i = 0, e = m_nnz; i < e; ++i)
          ++narr[_mv+Msubj[i]+1]; 
        for (int i = 0, e = Mdim1; i < e; ++i)
          narr[_mv+i+1]+=narr[_mv+i]; 
        // A stable scatter: within a column the entries keep their row-major order, so their rows
        // increase, as the sparse merge needs.
        for (int i = 0, e = m_nnz; i < e; ++i)
        { 
          narr[_marr+narr[_mv+Msubj[i]]] = i; 
          narr[_mv+Msubj[i]]++; 
        }
        // The scatter moved each start to the next column's start. Shifting right and zeroing slot
        // 0 restores them.
        for (int i = 0, e = Mdim1; i < e; ++i)
          narr[_mv+Mdim1-i] = narr[_mv+Mdim1-i-1];
        narr[_mv] = 0;

        

        /*********************************************************/
        /* Dense case                                            */
        /*********************************************************/

        int new_nnz,new_ncode,new_nd;
        {
          new_ncode = 0; 
          new_nd = 0;
          new_nnz = 0;
          if (!hassp)
          {
            /* when expr (is dense) */
            int k = 0;
            // A dense operand stores every element, so each M column present yields one result
            // element. X[j,i] is read directly at j*op_dim1 + i; for example, with op_dim1 = 4 the
            // M entry (i=1, j=2) reads position 9.
            while (k < m_nnz)
            {
              int j1 = Msubj[narr[_marr+k]];
              // [k1,k) is the run of column-sorted entries that belong to column j1.
              int k1 = k; while (k < m_nnz && j1 == Msubj[narr[_marr+k]]) ++k;

              /* column j1 exists */
              for (int jj = k1, kk = k; jj < kk; ++jj)
              {
                int m_ik = narr[_marr+jj];
                int rowidx= Msubj[m_ik]*op_dim1+Msubi[m_ik];

                new_nnz += ntArr[ptr_base+rowidx+1]-ntArr[ptr_base+rowidx];
                // Each term keeps its code atoms and gains a CONST and a MUL.
                if (ncodeatom > 0)
                  new_ncode += ntArr[codeptr_base + ntArr[ptr_base + rowidx+1]] - ntArr[codeptr_base + ntArr[ptr_base+rowidx]] + 2*(ntArr[ptr_base + rowidx+1]-ntArr[ptr_base+rowidx]);
              }
              ++new_nd;
            }
          }
          else
          {
            /* Sparse case */
            int sp_this = 0, ptr_mat = 0;
            // Sparse operand: for each result index i1, take X's stored elements in row i1 and M's
            // entries in column i1, and merge them on X column against M row. Rows are found as
            // contiguous runs of sp, so the operand's elements are expected in increasing index
            // order.
            for (int i1 = 0, e1 = Mdim1; i1 < e1; ++i1)
            {
              int spidx = sp_this; while (sp_this < nelem && (ntpArr[sp_base+sp_this]/op_dim1 == i1)) ++sp_this;
              int vardim_idx = ptr_mat;  while (ptr_mat < m_nnz && Msubj[narr[_marr+ptr_mat]] == i1) ++ptr_mat;
              int _nd_tmp = 0;
              while (spidx < sp_this && vardim_idx < ptr_mat)
              {
                int mat_ik =  narr[_marr+vardim_idx];
                if (ntpArr[sp_base+spidx]%op_dim1 < Msubi[mat_ik])
                  ++spidx;
                else if (ntpArr[sp_base+spidx]%op_dim1 > Msubi[mat_ik])
                  ++vardim_idx;
                else
                {
                  // spidx is an X element position, so it indexes ptr directly.
                  new_nnz += ntArr[ptr_base+spidx+1]-ntArr[ptr_base+spidx];
                  if (ncodeatom > 0)
                    new_ncode += ntArr[codeptr_base+ntArr[ptr_base+spidx+1]] - ntArr[codeptr_base+ntArr[ptr_base+spidx]] + 2*(ntArr[ptr_base+spidx+1]-ntArr[ptr_base+spidx]);
                  ++_nd_tmp;
                  ++spidx;
                  ++vardim_idx;
                }
              }
              // A result element exists only for an i1 with at least one matching pair.
              if (_nd_tmp > 0) ++ new_nd;
            }
          }
        }        

 
        // op_dim0 equals Mdim1, so the result is dense only when all Mdim1 diagonal positions are
        // present.
        bool newsp =  new_nd < op_dim0;

        rs.Alloc_expr(1,new_nd,new_nnz,newsp,new_ncode);

        int ptr_i  = rs.Ptr_base; 
        int nidxs_i= rs.Nidxs_base;
        // A dense result has no sp section, so the indices go to a temporary i64 block that is
        // popped at the end.
        int sp_i   = newsp ? rs.Sp_base : rs.Alloci64(new_nd);
        int cof_i  = rs.Cof_base;
        int shape_i= rs.Shape_base; 
        int code_i = rs.Code_base;
        int codeptr_i=rs.Codeptr_base;
        int cconst_i = rs.Cconst_base;
        long[] ntpr = rs.I64;
        double[] opr = rs.F64;
        int[] nar = rs.I32;


        // terms_ptr counts the result terms written and terms_ptr_i counts the code atoms written.
        int terms_ptr_i = 0;
        int terms_ptr  = 0;
        int elem_ptr = 0;
        
        nar[ptr_i] = 0;
        if (new_ncode > 0) nar[codeptr_i] = 0;
        
        nar[shape_i+0] = Mdim1;
        if (!hassp)
        {
          int k = 0;
          while (k < m_nnz)
          {
            int j1 = Msubj[narr[_marr+k]];
            int k1 = k; while (k < m_nnz && j1 == Msubj[narr[_marr+k]]) ++k;

            for (int jj = k1, kk = k;  jj < kk; ++jj)
            {
              int m_ik = narr[_marr+jj];
              int rowidx = Msubj[m_ik]*op_dim1+Msubi[m_ik];
              /* Data for [jj, j1 ] position */
              for (int p = ntArr[ptr_base+rowidx],  pend = ntArr[ptr_base+rowidx+1]; p < pend; ++p)
              {
                ntpr[nidxs_i+terms_ptr]   = ntpArr[nidxs_base+p];
                // Scale each copied term by M[i,j], the matrix entry for this pair.
                opr [cof_i+terms_ptr]     = op[cof_base+p]*Mval[m_ik];
                if (ncodeatom > 0)
                {
                  for (int q = ntArr[codeptr_base+p], qe = ntArr[codeptr_base+p+1]; q < qe; ++q)
                  {
                    nar[code_i+ terms_ptr_i ] = ntArr[code_base+q];
                    opr[cconst_i+  terms_ptr_i] = op[cconst_base+q];
                    ++terms_ptr_i;
                  }
                  // Append CONST M[i,j] and then MUL after the term's copied code.
                  nar[code_i+ terms_ptr_i]     = (int)Opcode.CONST;
                  opr[cconst_i+ terms_ptr_i]   = Mval[m_ik];
                  ++terms_ptr_i;
                  nar[code_i+ terms_ptr_i]     = (int)Opcode.MUL;
                  ++terms_ptr_i;
                  // codeptr entry t+1 marks the end of term t's code.
                  nar[codeptr_i+ terms_ptr+1] = terms_ptr_i;
                }
                ++terms_ptr;
              }
            }
            nar[ptr_i+elem_ptr+1] = terms_ptr;
            // The result index is the M column j1; elements come out in increasing column order.
            ntpr[sp_i+elem_ptr] = j1;
            ++elem_ptr;
          }
        }
        else
        {
          int sp_this = 0, ptr_mat = 0;
          // The fill pass repeats the counting walk step by step, so the written data match the
          // allocated sizes.
          for (int i1 = 0, e1 = Mdim1; i1 < e1; ++i1)
          {
            int spidx    = sp_this; while (sp_this < nelem && (ntpArr[sp_base+sp_this]/op_dim1 == i1))  ++sp_this;
            int vardim_idx = ptr_mat; while (ptr_mat < m_nnz && (Msubj[narr[_marr+ptr_mat]] == i1))  ++ptr_mat;
            int _nd_tmp = 0;
            /* merge positions */
            while (spidx < sp_this && vardim_idx < ptr_mat)
            {
              int mat_ik = narr[_marr+vardim_idx];
              if (ntpArr[sp_base+spidx]%op_dim1 < Msubi[mat_ik])
                ++spidx;
              else if (ntpArr[sp_base+spidx]%op_dim1 > Msubi[mat_ik])
                ++vardim_idx;
              else
              {
              /* Data for [j1, j1 ] position */
                for (int p = ntArr[ptr_base+spidx], pend = ntArr[ptr_base+spidx+1]; p < pend; ++p)
                {
                  ntpr[nidxs_i+terms_ptr]   = ntpArr[nidxs_base+p];
                  opr[cof_i+terms_ptr]     = op[cof_base+p]*Mval[mat_ik];

                  if (ncodeatom > 0)
                  {
                    for (int q = ntArr[codeptr_base+p], qe = ntArr[codeptr_base+p+1]; q < qe; ++q)
                    {
                      nar[code_i+ terms_ptr_i ] = ntArr[code_base+q];
                      opr[cconst_i+  terms_ptr_i] = op[cconst_base+q];
                      ++terms_ptr_i;
                    }
                    nar[code_i+ terms_ptr_i]     = (int)Opcode.CONST;
                    opr[cconst_i+ terms_ptr_i]     = Mval[mat_ik];
                    ++terms_ptr_i;
                    nar[code_i+ terms_ptr_i]     = (int)Opcode.MUL;
                    ++terms_ptr_i;
                    nar[codeptr_i+ terms_ptr+1]   = terms_ptr_i;
                  }
                  ++terms_ptr;
                }
                ++_nd_tmp; ++spidx; ++vardim_idx;
              }
            }
            if (_nd_tmp > 0)
            {
              nar[ptr_i+elem_ptr+1] = terms_ptr;
              // i1 increases with each outer step, so the written sp indices are sorted.
              ntpr[sp_i+elem_ptr] = i1;
              ++elem_ptr;
            }
          }
        }

        // The counting and fill passes must agree, otherwise the allocation does not fit the data.
        if (new_nnz != terms_ptr)
          throw new UnexpectedError ("Incorrect number of non-zeros");

        if (new_nd != elem_ptr)
          throw new UnexpectedError ("Incorrect number of elements");

        // Release the temporary sp block, then the column-sort scratch on xs.
        if (! newsp) rs.Popi64(new_nd);
        xs.Clear();
      }


      /** 
       * <summary>Validate matrix data</summary> 
       * <param name="mdim0">Number of rows, M</param>
       * <param name="mdim1">Number of columns, X</param>
       * <param name="msubi">Row sparsity pattern, M</param>
       * <param name="msubj">Column sparsity pattern, M</param>
       * <param name="mval">Matrix entries, M</param>
       * <param name="expr">Operand Z</param>
       * <returns>Always 1</returns>
       */


      private static int Validate(int mdim0,int mdim1,
                                  int[] msubi, int[] msubj, double[] mval,
                                  Expression expr)
      {
        int[] resDims = expr.GetShape();

        if (resDims.Length != 2)
          throw new DimensionError ("Invalid operand dimensions");
        int op_dim0 = resDims[0], op_dim1 = resDims[1];

        if ( mdim0 < 0 || mdim1 < 0 || op_dim0 < 0 || op_dim1 < 0 )
          throw new DimensionError ("Invalid operand dimensions");

        // X must be mdim1×mdim0, which makes X·M square of size mdim1.
        if ( mdim0 !=  op_dim1 || mdim1 != op_dim0 )
          throw new DimensionError ("Mismatching operand dimensions");

        if ( msubi.Length != msubj.Length || msubi.Length != mval.Length)
          throw new LengthError ("Invalid matrix data");

        int m_nnz = msubi.Length;

        /* Validation */
        bool outofrange = false, unsorted = false;
        for (int i = 0; i < m_nnz;  ++i)
          if ( msubi[i] < 0 || msubi[i] >= mdim0 || msubj[i] < 0 || msubj[i] >= mdim1)
            outofrange = true;

        // Entries must increase strictly in (row, column) order with no duplicates; the column
        // sort and the merges in Eval depend on it.
        for (int i = 0; i < m_nnz-1; ++i)
          if (msubi[i] > msubi[i+1] || (msubi[i] == msubi[i+1] && msubj[i] >= msubj[i+1]))
            unsorted = true;

        if (outofrange)
          throw new LengthError("Invalid matrix data");

        if (unsorted)
          throw new LengthError("Unsorted matrix data");

        // The value only feeds the constructor's unused last parameter.
        return 1;
      }
      public override string ToString()
      {
        return (new evnerel.fusion.Utils.StringBuffer())
          .A("ExprMulDiagRight(").A(Expr.ToString()).A(",m)")
          .ToString();
      }
    }
    
  }
}
