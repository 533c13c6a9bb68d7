/*
 * Multiplies an expression elementwise by a constant sparse array of the same shape. The array is
 * given as strictly increasing linear indices msp with values mcof, and positions missing from msp
 * drop out of the result. The result keeps the operand's shape and holds one element for each
 * index present both in msp and in the operand. Eval evaluates the operand onto ws, counts the
 * result's terms and code atoms, allocates on rs, and fills it in a pass that walks the indices in
 * the same order.
 */
namespace evnerel
{
  namespace fusion
  {

public  class ExprMulElement : BaseExpression
  {
    private Expression Expr;
    private long[]     Msp;
    private double[]   Mcof;

    /// <summary>
    /// Validation runs in this body, after the chained constructor has already stored the fields;
    /// any failure still throws before the object is returned.
    /// </summary>
    public ExprMulElement (double[] mcof, long[] msp, Expression expr)
      : this (mcof,msp,expr,1)
    {
      int[] exprShape = expr.GetShape();
      if ( mcof.Length != msp.Length )
        throw new LengthError ("Invalid matrix specification");
      
      // Each index must lie below the number of elements in the operand's shape.
      long shapesize  = Set.Size(exprShape);

      bool outofrange = false, unsorted = false;
      for ( int i = 0, e = msp.Length; i < e; ++i )
        if ( msp[i] < 0  || msp[i] >= shapesize )
          outofrange = true;

      // Indices must increase strictly, which excludes duplicates; the merge in Eval depends on
      // this.
      for (int i = 0, e = msp.Length-1; i < e; ++i)
        if ( msp[i] >= msp[i+1] )
          unsorted = true;
 
      if (outofrange)
        throw new IndexError("Invalid matrix data");
      if (unsorted)
        throw new IndexError("Matrix data not sorted");
    }

    protected internal ExprMulElement (double[] cof, long[] msp, Expression expr, int validated)
      : base (expr.GetShape())
    {
      Expr = expr;
      Mcof = cof;
      Msp = msp;
    }


    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
    {
      // The operand goes onto ws, leaving rs free for this node's result.
      Expr.Eval(ws,rs,xs);
      ws.Pop_expr();

      int nd        = ws.Nd, nelem = ws.Nelem, nnz = ws.Nnz;
      int ncodeatom = ws.Ncodeatom;
      bool hassp    = ws.Hassp;
      int shape_base, ptr_base, nidxs_base, sp_base, cof_base, code_base, codeptr_base,cconst_base;
      int[]  narr  = ws.I32;
      long[] ntparr= ws.I64;
      double[] op   = ws.F64;

      shape_base   = ws.Shape_base;
      ptr_base     = ws.Ptr_base;
      nidxs_base   = ws.Nidxs_base;
      sp_base      = ws.Sp_base;
      cof_base     = ws.Cof_base;
      code_base    = ws.Code_base;
      codeptr_base = ws.Codeptr_base;
      cconst_base  = ws.Cconst_base;
      

      int newnd=0, newnnz=0, newncode=0;

      if ( !hassp )
      {
        // A dense operand stores element n at position n, so every msp index is a stored position
        // and becomes one result element.
        newnd = Msp.Length;
        for ( int i = 0, e = Msp.Length; i < e; ++i )
          newnnz += narr[ptr_base+Msp[i]+1]-narr[ptr_base+Msp[i]];
        if (ncodeatom > 0)
          for (int i = 0, e = Msp.Length; i < e; ++i)
            newncode += narr[codeptr_base+narr[ptr_base+Msp[i]+1]]-narr[codeptr_base+narr[ptr_base+Msp[i]]]+2*(narr[ptr_base+Msp[i]+1]-narr[ptr_base+Msp[i]]);
      }
      else
      {
        int msp_ptr = 0, rows_ptr = 0;
        // Sparse operand: merge msp with the operand's sorted sp indices; only indices found in
        // both produce output.
        while ( msp_ptr < Msp.Length && rows_ptr < nelem )
        {
          if ( Msp[msp_ptr] < ntparr[sp_base+rows_ptr] )
            ++msp_ptr;
          else if (Msp[msp_ptr] > ntparr[sp_base+rows_ptr] )
            ++rows_ptr;
          else
          {
            newnnz += narr[ptr_base+rows_ptr+1]-narr[ptr_base+rows_ptr];
            if (ncodeatom > 0)
              newncode += narr[codeptr_base+narr[ptr_base+rows_ptr+1]] - narr[codeptr_base+narr[ptr_base+rows_ptr]] + 2*(narr[ptr_base+rows_ptr+1]-narr[ptr_base+rows_ptr]);

            ++msp_ptr; ++rows_ptr; ++ newnd;
          }
        }
      }

      // newshapesize is the total element count of the shape, and the result is dense only when it
      // holds all of them.
      long newshapesize = 1;
      for (int i = 0, e = nd; i < e; ++i)
        newshapesize *= narr[shape_base+i];
      bool newsp = newnd < newshapesize;

      int newshapelen = nd;

      rs.Alloc_expr(newshapelen, newnd, newnnz, newsp, newncode);

      // A dense result has no sp section, so sp_i points at a temporary i64 block that is released
      // at the end.
      int 
        ptr_i        = rs.Ptr_base,
        shape_i      = rs.Shape_base,
        nidxs_i      = rs.Nidxs_base,
        sp_i         = newsp ? rs.Sp_base : rs.Alloci64(newnd),
        cof_i        = rs.Cof_base,
        code_i       = rs.Code_base,
        codeptr_i    = rs.Codeptr_base,
        cconst_i     = rs.Cconst_base;

      long[] ntpr = rs.I64;
      double[] opr   = rs.F64;
      int[] nar    = rs.I32;

      // Here elem_ptr counts result terms, terms_ptr counts code atoms, and nd_ptr counts result
      // elements.
      int nd_ptr = 0, elem_ptr = 0, terms_ptr = 0;

      nar[ptr_i] = 0;
      if (newncode > 0) nar[codeptr_i] = 0;
      for ( int i = 0, e = newshapelen; i < e; ++i )
      {
        nar[shape_i+i] = narr[shape_base+i];
      }
      
      if (!hassp)
      {
        for (int i = 0, e = Msp.Length; i < e; ++i)
        {
          int p0 = narr[ptr_base+Msp[i]], p1 = narr[ptr_base+Msp[i]+1];

          for (int p = p0; p < p1; ++p)
          {
            ntpr[nidxs_i + elem_ptr]  = ntparr[nidxs_base+p];
            // Mcof[i] is the factor belonging to Msp[i].
            opr[cof_i + elem_ptr]    = op[cof_base+p]*Mcof[i];
            if (ncodeatom > 0)
            {
              for (int k =  narr[codeptr_base+p], ke = narr[codeptr_base+p+1];k < ke; ++k)
              {
                nar[code_i+terms_ptr] = narr[code_base+k];
                opr[cconst_i+terms_ptr] = op[cconst_base+k];
                ++terms_ptr;
              }
              // Append CONST Mcof[i] and then MUL after the term's copied code; codeptr stays
              // cumulative.
              nar[code_i+terms_ptr] = (int)Opcode.CONST;
              opr[cconst_i+terms_ptr] = Mcof[i];
              ++terms_ptr;
              nar[code_i+terms_ptr] = (int)Opcode.MUL;
              ++terms_ptr;
              nar[codeptr_i+elem_ptr+1] = terms_ptr;
            }
            ++elem_ptr;
          }
          nar[ptr_i+nd_ptr+1] = elem_ptr;
          ntpr[sp_i+nd_ptr]    = Msp[i];
          ++nd_ptr;
        }
      }
      else
      {
        int msp_ptr = 0, rows_ptr = 0;
        while (msp_ptr < Msp.Length && rows_ptr < nelem)
        {
          if ( Msp[msp_ptr] < ntparr[sp_base+rows_ptr] )
            ++msp_ptr;
          else if ( Msp[msp_ptr] > ntparr[sp_base+rows_ptr] )
            ++rows_ptr;
          else
          {
            int p0 = narr[ptr_base+rows_ptr], p1 = narr[ptr_base+rows_ptr+1];

            for (int p = p0; p < p1; ++p)
            {
              ntpr[nidxs_i+elem_ptr]    = ntparr[nidxs_base+p];
              // In the merge, the factor is taken at the matched msp position.
              opr[cof_i+elem_ptr]     = op[cof_base+p]*Mcof[msp_ptr];

              if (ncodeatom > 0)
              {
                for (int k =  narr[codeptr_base+p], ke = narr[codeptr_base+p+1];k < ke; ++k)
                {
                  nar[code_i+terms_ptr] = narr[code_base+k];
                  opr[cconst_i+terms_ptr] = op[cconst_base+k];
                  ++terms_ptr;
                }
                nar[code_i+terms_ptr]       = (int)Opcode.CONST;
                opr[cconst_i+terms_ptr]     = Mcof[msp_ptr];
                ++terms_ptr;
                nar[code_i+terms_ptr]       = (int)Opcode.MUL;
                ++terms_ptr;
                nar[codeptr_i+elem_ptr+1]  = terms_ptr;
              }
              ++elem_ptr;
            }
            nar[ptr_i+nd_ptr+1] = elem_ptr;
            ntpr[sp_i+nd_ptr]    = Msp[msp_ptr];
            ++msp_ptr;
            ++rows_ptr;
            ++nd_ptr;
          }
        }
      }

      // Release the temporary sp block used for a dense result.
      if (! newsp) rs.Popi64(newnd);
    }

    public override string ToString()
    {
      return (new evnerel.fusion.Utils.StringBuffer())
        .A("ExprMulElement(M,").A(Expr.ToString()).A(")")
        .ToString();
    }

  }
 }
}
