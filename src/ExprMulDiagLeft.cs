/*
 * Builds the diagonal of the product M·X as a one-dimensional expression of length mdim0. M is a
 * constant sparse mdim0×mdim1 matrix given as (row, column, value) triplets, and X is a
 * two-dimensional operand of shape mdim1×mdim0. Result element i collects, for every stored
 * M[i,k], the terms of X[k,i] scaled by M[i,k]; terms are appended one after another, never merged
 * by variable index. Eval evaluates the operand onto ws, counts the result's size in a first pass,
 * allocates it on rs, and fills it in a second pass that must visit the entries in the same order.
 * Validate runs before the fields are stored and enforces the row-major order that both passes
 * rely on.
 */
namespace evnerel
{
  namespace fusion
  {

    /**<summary>Multiplies an expression on the left by a matrix represented as a diagonal</summary> */
    public class ExprMulDiagLeft : BaseExpression
    {
      /// <summary>
      /// The operand X, evaluated afresh on every Eval.
      /// </summary>
      private Expression Expr;
      /// <summary>
      /// Mval, Msubj and Msubi are parallel arrays of equal length, sorted by row and then strictly
      /// by column, as Validate checks.
      /// </summary>
      private double[]   Mval;
      private int[]      Msubj;
      private int[]      Msubi;
      private int        Mdim1;
      private int        Mdim0;

      /**<summary>Protected (validated) constructor</summary>*/

      protected internal ExprMulDiagLeft(int mdim0, int mdim1,
                                          int[] msubi, int[] msubj, double[] mval,
                                          Expression expr, int validated)
        : base(new int[]{mdim0})
      {
        // The last parameter is never read. The public constructor passes Validate's result in it,
        // so the checks run before this body. The arrays are stored by reference and are not
        // copied.
        Mdim0 = mdim0;
        Mdim1 = mdim1;
        Msubi = msubi;
        Msubj = msubj;
        Mval  = mval;
        Expr  = expr;

      }

      /**
       * <summary>
       * Create an ExprMulDiagLeft corresponding to a multiplication of matrix represented as a diagonal by an expression
       * </summary>
       * <param name="mdim0">Number of rows in multiplier</param>
       * <param name="mdim1">Number of columns in multiplier</param>
       * <param name="msubi">Sparsity pattern for multiplier</param>
       * <param name="msubj">Sparsity pattern for multiplier</param>
       * <param name="mval">Values of multiplier</param>
       * <param name="expr">Operand</param>
       */

      public ExprMulDiagLeft(int mdim0, int mdim1,
                             int[] msubi, int[] msubj, double[] mval,
                             Expression expr)
        : this ( mdim0,mdim1, msubi,msubj,mval, expr, Validate(mdim0,mdim1, msubi,msubj,mval, expr) )
      {}

      /**<summary>: Eval()</summary>*/

      public override void Eval( WorkStack rs, WorkStack ws, WorkStack xs )
      {
        // The operand is evaluated with ws as its result stack and rs as its scratch, so its
        // output stays intact in ws while this node writes its own result to rs.
        Expr.Eval(ws,rs,xs);
        // After Pop_expr, the ws counts, flags and *_base offsets read below describe the operand
        // just evaluated.
        ws.Pop_expr();

        int[] narr   = ws.I32;
        long[] ntparr = ws.I64;
        double[] op  = ws.F64;
        
        int nd,        nelem, nnz, ncodeatom;
        bool hassp;
        int ptr_base,code_base,cconst_base,codeptr_base;
        int shape_base, sp_base, nidxs_base, cof_base;

        nd        = ws.Nd;
        nelem     = ws.Nelem;
        nnz       = ws.Nnz;
        hassp     = ws.Hassp;
        ncodeatom = ws.Ncodeatom;

        ptr_base     = ws.Ptr_base;
        code_base    = ws.Code_base;
        cconst_base  = ws.Cconst_base;
        codeptr_base = ws.Codeptr_base;

        shape_base    = ws.Shape_base;
        sp_base       = ws.Sp_base;
        nidxs_base    = ws.Nidxs_base;
        cof_base      = ws.Cof_base;

        // X must be a matrix; its element (r, c) has linear index r*op_dim1 + c.
        if (nd != 2)
          throw new DimensionError("Invalid operator shape for multiplication");

        int op_dim0 = narr[shape_base+0], op_dim1 = narr[shape_base+1];

        /*********************************************************/
        /* Dense case                                            */
        /*********************************************************/

        if (!hassp)
        {
          // The first pass only counts: result terms, result code atoms, and j, the number of
          // distinct M rows. Each distinct row becomes one result element.
          int new_nnz = 0, new_ncode = 0;

          int i = 0;
          int j = 0;
          while ( i < Msubi.Length )
          {
            // This loop consumes the run of M entries that share row ii, and it advances the outer
            // cursor i itself.
            for (int ii = Msubi[i]; i < Msubi.Length && Msubi[i] == ii; ++i )
            {
              // A dense operand stores every element in row-major order, so X[k,i] with k = Msubj
              // and i = Msubi sits at position k*op_dim1 + i. Example: with op_dim1 = 3, the M
              // entry (2,1) reads X[1,2] at position 5.
              int rowidx = Msubj[i]*op_dim1+Msubi[i];

              new_nnz += narr[ptr_base+rowidx+1]-narr[ptr_base+rowidx];

              // Each term keeps its own code atoms and gains two more, a CONST and a MUL. Example:
              // an element with 2 terms spanning 7 atoms adds 7 + 2*2 = 11.
              if (ncodeatom > 0)
                new_ncode += narr[codeptr_base + narr[ptr_base + rowidx+1]] - narr[codeptr_base + narr[ptr_base+rowidx]] + 2*(narr[ptr_base + rowidx+1]-narr[ptr_base+rowidx]);             
            }
            ++j;
          }

          // The result is dense only when every row 0..Mdim0-1 of M has at least one entry;
          // otherwise a sparsity pattern lists the rows present.
          bool newsp = j < Mdim0;

          rs.Alloc_expr(1,j,new_nnz,newsp,new_ncode);
                    
          int ptr_i    = rs.Ptr_base;
          int nidxs_i  = rs.Nidxs_base;
          // A dense result has no sp section, so the row indices are written to a temporary i64
          // block that Popi64 releases after the fill.
          int sp_i     = newsp ? rs.Sp_base : rs.Alloci64(j);
          int cof_i    = rs.Cof_base;
          int shape_i  = rs.Shape_base;
          int code_i   = rs.Code_base;
          int codeptr_i=rs.Codeptr_base;
          int cconst_i = rs.Cconst_base;
          long[] ntpr  = rs.I64;
          double[] opr = rs.F64;
          int[] nar    = rs.I32;

          // ptr and codeptr are cumulative offset arrays, and each needs a leading zero before
          // entries are appended.
          nar[ptr_i] = 0;
          // codeptr gets its leading zero only when the result has code atoms.
          if (new_ncode > 0)
            nar[codeptr_i] = 0;
          nar[shape_i+0] = Mdim0;

          int elem_ptr = 0, terms_ptr = 0, code_ptr = 0;

          i = 0;
          while (i < Msubi.Length)
          {
            int ii = Msubi[i];

            for ( ; i < Msubi.Length && Msubi[i] == ii; ++i )
            {
              int rowidx = Msubj[i]*op_dim1+Msubi[i];

              // Copy every term of X[k,i], scaling its coefficient by M[i,k].
              for (int p = narr[ptr_base+rowidx], pe = narr[ptr_base+rowidx+1]; p < pe; ++p)
              {
                ntpr[nidxs_i +terms_ptr] = ntparr[nidxs_base+p];
                opr [cof_i   +terms_ptr] = op[cof_base+p]*Mval[i];

                if (new_ncode > 0)
                {
                  for (int q =  narr[codeptr_base+p], qe =  narr[codeptr_base+p+1]; q < qe; ++q)
                  {
                    nar [code_i  +code_ptr] = narr[code_base+q];
                    opr[cconst_i +code_ptr] = op[cconst_base+q];
                    ++code_ptr;
                  }
                  // Append CONST M[i,k] and then MUL after the term's copied code, so the
                  // evaluated term is scaled by the same factor as its coefficient.
                  nar [code_i  +code_ptr]   = (int)Opcode.CONST;
                  opr[cconst_i +code_ptr]   = Mval[i];
                  ++code_ptr;
                  nar [code_i  +code_ptr]   = (int)Opcode.MUL;
                  ++code_ptr;
                  // codeptr entry t+1 marks the end of term t's code.
                  nar [codeptr_i+terms_ptr+1]   = code_ptr;
                }
                ++terms_ptr;
              }
            }
            // Close result element ii once all its M entries are done; elements come out in
            // increasing row order.
            nar [ptr_i+elem_ptr+1]  = terms_ptr;
            ntpr [sp_i+elem_ptr]    = ii;
            ++elem_ptr;
          }
          // Release the temporary sp block taken for a dense result.
          if (!newsp)
            rs.Popi64(j);
        }
        else
        {
          // With a sparse operand only the stored X elements exist, so M entries are matched
          // against them by merging sorted sequences.
          int new_nnz = 0, new_ncode = 0, new_nd = 0;

          // Scratch on xs: sparr holds the column counts and then the column starts, and ptrarr
          // holds X element positions regrouped by column.
          int sparr  = xs.Alloci32(op_dim1+1);
          int ptrarr = xs.Alloci32(nelem);
          xs.Alloci32(Mdim0+1);
          int[] na_xs  = xs.I32;

          int _j = 0, _k = 0;

          /* Sort elements by column */
          for (int i = 0, e = op_dim1+1; i < e; ++i)
            na_xs[sparr+i] = 0;

          // Counting sort keyed by column c = sp % op_dim1, which pairs with M's row index. Counts
          // go one slot to the right, so the prefix sum below turns them into column starts.
          for (int i =0, e = nelem; i < e; ++i)
            ++na_xs[sparr + ntparr[sp_base+i]%op_dim1 + 1];

          for (int i = 0, e = op_dim1; i < e; ++i)
            na_xs[sparr+i+1] += na_xs[sparr+i];

          // Scatter the element positions by column. Within a column the positions keep their
          // input order, so rows increase there whenever the sp indices do, and the inner merge on
          // Msubj needs that.
          for (int i =0, e = nelem; i < e; ++i)
          {
            int rowidx = (int)(ntparr[sp_base+i]%op_dim1);
            na_xs[ptrarr+na_xs[sparr+rowidx]] = i;
            na_xs[sparr+rowidx]++;
          }

          // The scatter moved each start forward to the next column's start. Shifting right by one
          // slot and zeroing slot 0 restores the starts. Example: counts 2,1 give starts 0,2,3;
          // after the scatter they read 2,3,3, and the shift gives 0,2,3 again.
          for (int i = 0, e = op_dim1; i < e; ++i)
            na_xs[sparr+op_dim1-i] = na_xs[sparr+op_dim1-i-1];

          na_xs[sparr+0] = 0;

          // Outer merge of M rows (Msubi) against X columns (sp % op_dim1) in column-sorted order;
          // the side holding the smaller index advances.
          while (_k < Msubi.Length && _j < nelem)
          {
            if (Msubi[_k] < ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1)
              ++_k;
            else if (Msubi[_k] > ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1)
              ++_j;
            else
            {
              long this_i = ntparr[sp_base + na_xs[ptrarr+_j]]%op_dim1;

              // On a match, [kstart,_k) is the run of M entries for this row and [jstart,_j) is
              // the run of X elements in this column. Both cursors end just past their runs.
              int kstart = _k;
              while (_k < Msubi.Length && Msubi[_k] == Msubi[kstart])
                ++_k;
              
              int jstart = _j;

              while (_j < nelem && ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1 == this_i)
                ++_j;

              int _jj = jstart, _kk = kstart;
              int _nd_tmp = 0;

              while ( _jj < _j && _kk < _k )
              {
                int mat_k = na_xs[ptrarr+_jj];

                // Inner merge of M's column k against X's row (sp / op_dim1). Each equal pair
                // contributes the terms of X[k,i] times M[i,k].
                if (Msubj[_kk] < ntparr[sp_base+mat_k]/op_dim1)
                  ++_kk;
                else if (Msubj[_kk] > ntparr[sp_base+mat_k]/op_dim1)
                  ++_jj;
                else
                {
                  /* Compute data for row this_i of the result */

                  new_nnz += narr[ptr_base+mat_k+1] - narr[ptr_base+mat_k];

                  if (ncodeatom > 0)
                    new_ncode += narr[codeptr_base+narr[ptr_base+mat_k+1]]-narr[codeptr_base+narr[ptr_base+mat_k]]+2*(narr[ptr_base+mat_k+1]-narr[ptr_base+mat_k]);

                  ++_nd_tmp;
                  ++_kk;
                  ++_jj;
                }
              }
              // A row becomes a result element only if at least one pair matched.
              if (_nd_tmp > 0)
                ++ new_nd;
            }
          }
          // The sparse path can still yield a dense result when every row 0..Mdim0-1 matched.
          bool newsp = new_nd < Mdim0;

          rs.Alloc_expr (1,new_nd,new_nnz,newsp,new_ncode);
        
          int ptr_i    = rs.Ptr_base;
          int nidxs_i  = rs.Nidxs_base;
          int sp_i     = newsp ? rs.Sp_base : rs.Alloci64(new_nd);
          int cof_i    = rs.Cof_base;
          int shape_i  = rs.Shape_base;
          int code_i   = rs.Code_base;
          int codeptr_i= rs.Codeptr_base;
          int cconst_i = rs.Cconst_base;
          long[] ntpr  = rs.I64;
          double[] opr = rs.F64;
          int[] nar = rs.I32;

          int terms_ptr = 0, code_ptr = 0;
          nar[ptr_i] = 0;
          if (new_ncode > 0)
            nar[codeptr_i] = 0;
          nar[shape_i+0] = Mdim0;

          // The fill pass repeats the same merge from the start, so it writes matches in exactly
          // the order in which they were counted.
          _j = 0; _k = 0;
          int elem_ptr = 0;

          while (_k < Msubi.Length && _j < nelem)
          {
            if (Msubi[_k] < ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1)
              ++_k;
            else if (Msubi[_k] > ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1)
              ++_j;
            else
            {
              long this_i = ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1; 

              int kstart = _k;

              while (_k < Msubi.Length && Msubi[_k] == Msubi[kstart])
                ++_k;
              int jstart = _j;
              while (_j < nelem && ntparr[sp_base+na_xs[ptrarr+_j]]%op_dim1 == this_i)
                ++_j;

              int jj = jstart, kk = kstart;

              int _nd_tmp = 0;

              while (jj < _j && kk < _k)
              {
                int mat_k = na_xs[ptrarr+jj];
                if (Msubj[kk] < ntparr[sp_base+mat_k]/op_dim1)
                  ++kk;
                else if (Msubj[kk] > ntparr[sp_base+mat_k]/op_dim1)
                  ++jj;
                else
                {
                  for (int p = narr[ptr_base+mat_k], pe = narr[ptr_base+mat_k+1]; p < pe; ++p)
                  {
                    ntpr[nidxs_i+terms_ptr] = ntparr[nidxs_base+p];
                    // The factor is taken at kk, the entry matched inside the row's run.
                    opr[cof_i+terms_ptr]    = op[cof_base+p]*Mval[kk]; 

                    if (ncodeatom > 0)
                    {
                      for (int q = narr[codeptr_base+p], qe = narr[codeptr_base+p+1]; q < qe; ++q)
                      {
                        nar[code_i+code_ptr]    = narr[code_base+q];
                        opr[cconst_i+code_ptr]  = op[cconst_base+q];
                        ++code_ptr;
                      }
                      nar[code_i+code_ptr]      = (int)Opcode.CONST;
                      opr[cconst_i+code_ptr]    = Mval[kk];
                      ++code_ptr;
                      nar[code_i+code_ptr]      = (int)Opcode.MUL;
                      ++code_ptr;
                      nar[codeptr_i+terms_ptr+1] = code_ptr;
                    }
                    ++terms_ptr;
                  }
                  ++_nd_tmp;
                  ++kk;
                  ++jj;
                }
              }

              // As in the counting pass, rows with no matching pair produce no element.
              if (_nd_tmp> 0)
              {
                nar[ptr_i+elem_ptr+1] = terms_ptr;
                ntpr[sp_i+elem_ptr]   = this_i;
                ++elem_ptr;
              }
            }
          }
          // The counting and fill passes must agree on both totals, or the allocated sizes no
          // longer fit the data written.
          if (terms_ptr != new_nnz)
            throw new UnexpectedError("Internal: Incorrect number of non-zeros");
          if (elem_ptr != new_nd)
            throw new UnexpectedError("Internal: Incorrect number of elements");
          if (!newsp)
            rs.Popi64(new_nd);
        }
        // Releases the scratch taken on xs.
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
          // The operand X must be mdim1×mdim0, so M·X is square and its diagonal has mdim0
          // entries.
          int[] resDims = expr.GetShape();

          if (resDims.Length != 2)
            throw new DimensionError ("Invalid operand dimensions");
          int op_dim0 = resDims[0], op_dim1 = resDims[1];

          if (mdim0 < 0 || mdim1 < 0)
            throw new DimensionError("Invalid operand dimensions");

          if ( mdim1 != op_dim0 || mdim0 != op_dim1 )
            throw new DimensionError ("Mismatching operand dimensions");

          if ( msubi.Length != msubj.Length || msubi.Length != mval.Length )
            throw new LengthError ("Invalid matrix data");

          int m_nnz = msubi.Length;

          /* Validation */
          bool outofrange = false, unsorted = false;
          for ( int i = 0; i < m_nnz;  ++i )
            if ( msubi[i] < 0 || msubi[i] >= mdim0 || msubj[i] < 0 || msubj[i] >= mdim1 )
              outofrange = true;

          // Entries must increase strictly in (row, column) order, which also excludes duplicates.
          // Eval's row grouping and its merges depend on this.
          for ( int i = 0; i < m_nnz-1; ++i )
            if ( msubi[i] > msubi[i+1] || (msubi[i] == msubi[i+1] && msubj[i] >= msubj[i+1]) )
              unsorted = true;

          if (outofrange)
            throw new LengthError("Invalid matrix data");

          if (unsorted)
            throw new LengthError("Unsorted matrix data");

          // The value only feeds the constructor's unused last parameter.
          return 1;
        }
        public override string ToString ()
        {
          return (new evnerel.fusion.Utils.StringBuffer())
            .A("ExprMulDiagLeft(m,").A(Expr.ToString()).A(")")
            .ToString();  
        }
    }
    
  }
}
