/*
 * Builds the diagonal of E·P as a one-dimensional expression, where E is an m×n expression and P
 * an n×m parameter. Output entry i collects the terms of E[i,k], each combined with P[k,i], for
 * every k where both are present. After evaluating E onto ws and copying P's sparsity and value
 * indexes into xs, Eval sorts P's nonzero positions by column with a counting sort, so both paths
 * can walk P column by column. Sparse E is merged against that order using E's rows as keys, while
 * dense E is addressed directly as E[col,row]. Each path counts first, allocates the result on rs,
 * and then writes it with the same walk.
 */
namespace evnerel.fusion
{
    public class ExprMulParamDiagRight : BaseExpression
    {
        private Expression E;
        private Parameter P;

        /// <summary>
        /// The result length is E's first dimension. P of shape (n,m) is accepted only with E of
        /// shape (m,n); for example, E (2,3) needs P (3,2) and gives a length-2 result.
        /// </summary>
        public ExprMulParamDiagRight(Expression e, Parameter p) : base( new int[]{ e.GetDim(0) })
        {
            P = p;
            E = e;

            if (p.GetND() != 2 || e.GetND() != 2)
                throw new DimensionError("Invalid operand dimensions for multiplication");
           
            if (p.GetDim(1) != e.GetDim(0) || p.GetDim(0) != e.GetDim(1))
                throw new DimensionError("Invalid operand dimensions for multiplication");
        }

        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            E.Eval(ws, rs, xs);
            ws.Pop_expr();

            int[]    Ei32 = ws.I32;
            long[]   Esp  = ws.I64;
            double[] Ecof = ws.F64;

            int ND=ws.Nd, ELEM=ws.Nelem, NNZ = ws.Nnz;
            bool hassp = ws.Hassp;

            int    e_nz_ptr = ws.Ptr_base;
            int    cofidx_atom_count = ws.Ncodeatom;
            int    e_shape = ws.Shape_base;
            int    Esx     = ws.Sp_base;
            int    Eidxs   = ws.Nidxs_base;
            int    Ecofb   = ws.Cof_base;
            int    Econst  = ws.Cconst_base;
            int    Ecodep  = ws.Codeptr_base;
            int    Ecode   = ws.Code_base;

            // This repeats the shape check on the evaluated E, whose stored shape drives the
            // indexing below.
            if (ND != 2 || Ei32[e_shape] != P.GetDim(1) || Ei32[e_shape+1] != P.GetDim(0))
                throw new DimensionError("Invalid operand dimensions for multiplication");

            // Parameter stuff
            int    other_nnz  = P.GetNumNonzero();
            int    xspi  = xs.Alloci64(other_nnz);
            long[] xsp   = xs.I64;
            int    xidxsi = xs.Alloci32(P.GetNumNonzero());
            int[]  xidxs = xs.I32;
            P.GetAllIndexes(xidxs,xidxsi);
            P.GetSp(xsp, xspi);
            int    rows   = P.GetDim(0);
            int    cols   = P.GetDim(1);

            /* 
               Structure of the final expression must be:
               for each output column
               .. for each parameter row with element
               .... emit one linear expression
               */

            int nzrows = Ei32[e_shape];
            // nzrows equals cols of P and nzcols equals rows of P. E's row-major linear index is
            // erow*nzcols + ecol.
            int nzcols = Ei32[e_shape+1];

            int pidxspi = xs.Alloci32(other_nnz);
            int qp      = xs.Alloci32(cols+1);
            int[] pidxsp = xs.I32;

            {
                // Sort according to columns
                int jp,jnit;
                // Counting sort of P's nonzero positions (not their linear indexes) by column.
                // Slot qp+c+1 gets column c's count, the running sum makes qp+c column c's start,
                // and placement fills pidxspi. Example: cols=2 and nonzeros at linear 0,1,3 give
                // counts [0,1,2], starts [0,1], and order 0 | 1,2. Stability keeps each column's
                // entries in ascending row order. The last slot is not summed and is not read
                // afterwards.
                for (jp = 0, jnit = cols+1; jp < jnit; ++jp)
                    pidxsp[qp+jp] = 0;
                
                for (jp = 0, jnit = other_nnz; jp < jnit; ++jp)
                    ++pidxsp[qp+xsp[xspi + jp] % cols+1];

                for (jp = 1; jp < cols; ++jp)
                    pidxsp[qp+jp] += pidxsp[qp+jp-1];
                
                for (jp = 0, jnit = other_nnz; jp < jnit; ++jp)
                {
                    long cc = xsp[xspi + jp] % cols;
                    pidxsp[pidxspi+pidxsp[qp+cc]] = jp;
                    ++pidxsp[qp+cc];
                }
            }

            if (hassp)
            {
                // Sparse expression

                // Count
                int    clistlen=0;
                int    nnz = 0;
                int    ncode=0;
                {
                    int ip=0, ie=0;

                    // The counting merge matches E's elements, in row-major order, on their row
                    // against P's columns. Mismatches advance one entry at a time, while the
                    // writing pass skips whole groups; both reach the same matching group pairs,
                    // so the counts fit what is written.
                    while (ie < ELEM && ip < other_nnz)
                    {
                        long row = Esp[Esx+ie] / nzcols;
                        long col = xsp[xspi + pidxsp[pidxspi+ip]] % cols;
                        if (row < col)
                            ++ie;
                        else if (row > col)
                            ++ip;
                        else
                        {
                            // On equal keys, both groups are delimited and then merged on E's
                            // column against P's row. Each match is E[i,k] with P[k,i], and hit
                            // makes row i one output entry. This relies on E's sparsity being
                            // ascending.
                            int ie0 = ie++;
                            int ip0 = ip++;
                            for (; ie < ELEM && Esp[Esx+ie] / nzcols == row; ++ie) {}
                            for (; ip < other_nnz && xsp[xspi + pidxsp[pidxspi+ip]] % cols == col; ++ip) {}

                            bool hit = false;
                            while (ie0 < ie && ip0 < ip)
                            {
                                long ecol = Esp[Esx+ie0] % nzcols;
                                long prow = xsp[xspi + pidxsp[pidxspi+ip0]] / cols;
                                if (ecol < prow)
                                    ++ie0;
                                else if (ecol > prow)
                                    ++ip0;
                                else
                                {
                                    hit = true;
                                    // Example: a matched E element with 3 terms and no code adds 3
                                    // to nnz and 9 to ncode.
                                    int ecl = Ei32[e_nz_ptr + ie0+1] - Ei32[e_nz_ptr+ie0];
                                    nnz += ecl;
                                    if (cofidx_atom_count > 0)
                                        ncode += (Ei32[Ecodep+Ei32[e_nz_ptr+ie0+1]] - Ei32[Ecodep+Ei32[e_nz_ptr+ie0]]) + 4*ecl;
                                    else
                                        ncode += 3 * ecl;
                                    ++ie0;
                                    ++ip0;
                                }
                            }
                            // row is an output index

                            if (hit)
                                ++clistlen;
                        }
                    }
                }

                int  elmshape = 1, elmlen = clistlen, elmnnz = nnz;
                // Output entries are distinct rows of E, so clistlen cannot exceed nzrows.
                // Equality allows a dense result.
                bool elmhassp = clistlen < nzrows;

                rs.Alloc_expr(elmshape, elmlen, elmnnz, elmhassp, ncode);

                int   elmnzptr = rs.Ptr_base;
                int   elmnidxs_base = rs.Nidxs_base;
                // A dense result still needs somewhere to write the row indexes, so a temporary
                // i64 block is allocated and later popped.
                int   elmsx = elmhassp ? rs.Sp_base : rs.Alloci64(elmlen);
                int   elmcof = rs.Cof_base;
                bool  elmhassp_v = rs.Hassp;
                int   elmshape_base = rs.Shape_base;
                int   elmcodeptr = rs.Codeptr_base;
                int   elmcode = rs.Code_base;
                int   elmconst = rs.Cconst_base;
                long[] elm_nidxs = rs.I64;
                double[] elm_cof = rs.F64;
                int[] ewsh = rs.I32;

                ewsh[elmnzptr] = 0;
                if (ncode > 0)
                    ewsh[elmcodeptr] = 0;
                // The shape is E's row count even when fewer entries are stored.
                ewsh[elmshape_base] = nzrows;

                if (elmlen > 0)
                {
                    // ihits counts output entries written; ic and icode count terms and atoms, and
                    // all of them must reach the counted totals.
                    int ip=0, ie=0, ic=0, icode=0, ihits=0;
                    while (ie < ELEM && ip < other_nnz)
                    {
                        long row = Esp[Esx+ie] / nzcols;
                        long col = xsp[xspi + pidxsp[pidxspi+ip]] % cols;
                        if (row < col)
                        {
                            for (; ie < ELEM && Esp[Esx+ie] / nzcols == row; ++ie) {}
                        }
                        else if (row > col)
                        {
                            for (; ip < other_nnz && xsp[xspi + pidxsp[pidxspi+ip]] % cols == col; ++ip) {}
                        }
                        else
                        {
                            int ie0 = ie++;
                            int ip0 = ip++;
                            for (; ie < ELEM && Esp[Esx+ie] / nzcols == row; ++ie) {}
                            for (; ip < other_nnz && xsp[xspi + pidxsp[pidxspi+ip]] % cols == col; ++ip) {}

                            int hits = 0;
                            while (ie0 < ie && ip0 < ip)
                            {
                                long ecol = Esp[Esx+ie0] % nzcols;
                                long prow = xsp[xspi + pidxsp[pidxspi+ip0]] / cols;
                                if (ecol < prow)
                                    ++ie0;
                                else if (ecol > prow)
                                    ++ip0;
                                else
                                {
                                    int cl;
                                    for (cl=Ei32[e_nz_ptr+ie0]; cl < Ei32[e_nz_ptr+ie0+1]; ++cl)
                                    {
                                        elm_nidxs[elmnidxs_base + ic] = Esp[Eidxs + cl];
                                        elm_cof[elmcof + ic] = 0.0;

                                        ewsh[elmcode+icode] = Utils.Code.CONST;
                                        elm_cof[elmconst+icode] = Ecof[Ecofb + cl];
                                        ++icode;

                                        if (cofidx_atom_count > 0)
                                        {
                                            int capp,cit;
                                            for (cit = Ei32[Ecodep + cl], capp = Ei32[Ecodep + cl + 1]; cit<capp; ++cit)
                                            {
                                                ewsh[elmcode+icode] = Ei32[Ecode + cit];
                                                elm_cof[elmconst+icode] = Ecof[Econst + cit];
                                                ++icode;
                                            }

                                            ewsh[elmcode+icode] = Utils.Code.ADD;
                                            ++icode;
                                        }
                                        
                                        ewsh[elmcode+icode] = Utils.Code.VAR;
                                        // pidxsp[pidxspi+ip0] recovers the matched nonzero's
                                        // original position in P, which indexes P's value-index
                                        // block at xidxsi.
                                        elm_cof[elmconst+icode] = pidxsp[xidxsi + pidxsp[pidxspi+ip0]];
                                        ++icode;

                                        ewsh[elmcode+icode] = Utils.Code.MUL;
                                        ++icode;

                                        ewsh[elmcodeptr+ic+1] = icode;
                                        ++ic;
                                    }
                                    ++hits;
                                    ++ie0;
                                    ++ip0;
                                }
                            }

                            // row is an output index            
                            if (hits > 0)
                            {
                                // The output index is E's row, which equals the matched column of
                                // P.
                                elm_nidxs[elmsx + ihits] = row;
                                ewsh[elmnzptr + ihits+1] = ic;
                                ++ihits;
                            }
                        }
                    }

                    // These checks compare the writing pass against the counting pass and against
                    // the stored shape.
                    if (clistlen > ewsh[elmshape_base]) throw new UnexpectedError("Internal: Invalid shape");
                    if (ihits != clistlen) throw new UnexpectedError("Internal: Invalid num elements");
                }

                if (!elmhassp_v) rs.Popi64(clistlen);
                xs.Clear();
            }
            else
            {
                // Non-sparse expression
                int incodeptr = 0;
                int outnnz=0;
                int outlen=0;

                // Each column group of P becomes one output entry, so outlen grows once per group,
                // whether or not the paired E elements hold terms.
                int p=0;
                int node, nit;
                while (p < other_nnz)
                {
                    long col = xsp[xspi + pidxsp[pidxspi+p]] % cols;
                    int sp = p++;
                    for (; p < other_nnz && xsp[xspi + pidxsp[pidxspi+p]] % cols == col; ++p) {}
                    // sp <= p are all indexes with cols equal 'col'
                    for (node = sp; node < p; ++node)
                    {
                        long row = xsp[xspi + pidxsp[pidxspi+node]] / cols;
                        // Example with E (2,3) and P (3,2): P's nonzero at linear 5 is row 2, col
                        // 1, and it pairs with E's linear 1*3+2 = 5, that is E[1,2], feeding
                        // output 1.
                        long inlinidx = col * nzcols + row;
                        int cl =  Ei32[e_nz_ptr + inlinidx+1] - Ei32[e_nz_ptr+inlinidx];
                        outnnz += cl;
                        incodeptr += cofidx_atom_count > 0 ?
                            (Ei32[Ecodep+Ei32[e_nz_ptr+inlinidx+1]]  - Ei32[Ecodep+Ei32[e_nz_ptr+inlinidx]]) + 4*cl :
                            3*cl;
                    }

                    ++outlen;
                }

                int  elmshape = 1, elmlen = outlen;
                // outlen counts P's distinct nonzero columns, so equality with nzrows allows a
                // dense result.
                bool elmhassp = outlen < nzrows;

                rs.Alloc_expr(elmshape, elmlen, outnnz, elmhassp, incodeptr);


                int   elmnzptr = rs.Ptr_base;
                int   elmnidxs_base = rs.Nidxs_base;
                int   elmsx = elmhassp ? rs.Sp_base : rs.Alloci64(outlen);
                int   elmcof = rs.Cof_base;
                bool  elmhassp_v = rs.Hassp;
                int   elmshape_base = rs.Shape_base;
                int   elmcodeptr = rs.Codeptr_base;
                int   elmcode = rs.Code_base;
                int   elmconst = rs.Cconst_base;
                long[]   elm_nidxs = rs.I64;
                double[] elm_cof = rs.F64;
                int[]    ewsh = rs.I32;

                ewsh[elmnzptr] = 0;
                if (incodeptr > 0)
                    ewsh[elmcodeptr] = 0;

                ewsh[elmshape_base] = nzrows;

                int ic=0,ip=0,icode=0;
                // The writing pass repeats the column grouping, so output entries follow ascending
                // column order.
                p = 0;
                while (p < other_nnz)
                {
                    long col = xsp[xspi + pidxsp[pidxspi+p]] % cols;

                    int sp=p;
                    ++p;
                    for (; p < other_nnz && xsp[xspi+pidxsp[pidxspi+p]] % cols == col; ++p) {}
                    // sp <= p are all indexes with cols equal 'col'

                    for (node = sp,nit=p; node < nit; ++node)
                    {
                        long row = xsp[xspi + pidxsp[pidxspi+node]] / cols;

                        long inlinidx = col * nzcols + row;

                        int j;
                        for (j=Ei32[e_nz_ptr+inlinidx]; j < Ei32[e_nz_ptr+inlinidx+1]; ++j)
                        {
                            elm_nidxs[elmnidxs_base + ic] = Esp[Eidxs + j];
                            elm_cof[elmcof + ic] = 0.0;
                            ewsh[elmcode+icode] = Utils.Code.CONST;
                            elm_cof[elmconst+icode] = Ecof[Ecofb + j];
                            ++icode;
                            
                            if (cofidx_atom_count > 0)
                            {
                                int capp,cit;
                                for (cit = Ei32[Ecodep+j],capp=Ei32[Ecodep+j+1]; cit<capp; ++cit)
                                {
                                    ewsh[elmcode+icode] = Ei32[Ecode + cit];
                                    elm_cof[elmconst+icode] = Ecof[Econst + cit];
                                    ++icode;
                                }
                                
                                ewsh[elmcode+icode] = Utils.Code.ADD;
                                ++icode;
                            }
                            
                            ewsh[elmcode+icode] = Utils.Code.VAR;
                            // The value index comes from the original position of P's nonzero,
                            // recovered through the sorted order.
                            elm_cof[elmconst+icode] = pidxsp[xidxsi + pidxsp[pidxspi+node]];
                            ++icode;
                                    
                            ewsh[elmcode+icode] = Utils.Code.MUL;
                            ++icode;

                            ewsh[elmcodeptr+ic+1] = icode;
                            
                            ++ic;
                        }
                    }

                    // col is an output index            
                    elm_nidxs[elmsx + ip] = col;
                    // ptr[ip+1] = ic closes the term range of output entry ip.
                    ewsh[elmnzptr + ip+1] = ic;
                    ++ip;
                }

                // These checks compare the written entries and terms against the counted outlen
                // and outnnz.
                if (outlen > ewsh[elmshape_base]) throw new UnexpectedError("Internal: Invalid shape");
                if (ip != outlen) throw new UnexpectedError("Internal: Invalid num elements");
                if (ic != outnnz) throw new UnexpectedError("Internal: Invalid num nonzeros");

                // For a dense result, the temporary block of column indexes is popped from rs
                // before xs is cleared.
                if (!elmhassp_v) rs.Popi64(outlen);
                xs.Clear();
            }
        }


        public override string ToString()
        {
            return new evnerel.fusion.Utils.StringBuffer().A("ExprMulParamDiagRight(").A(E.ToString()).A(",").A(P.ToString()).A(")").ToString();
        }
    }
}
