/*
 * Builds the diagonal of P·E as a one-dimensional expression, where P is a rows×cols parameter and
 * E a cols×rows expression. Output entry r collects the terms of E[k,r], each combined with
 * P[r,k], for every k where both are present. After evaluating E onto ws and copying P's sparsity
 * and value indexes to xs, Eval takes one of two paths. For sparse E it first reorders E's
 * elements by column with a counting sort, then matches P's rows against E's columns; for dense E
 * it addresses E[k,r] directly. Each path counts terms, atoms and output entries, allocates on rs,
 * and repeats the same walk to write. Rows without any pair get no entry.
 */
namespace evnerel.fusion
{
    public class ExprMulParamDiagLeft : BaseExpression
    {
        private Expression E;
        private Parameter  P;

        /// <summary>
        /// The result length is E's second dimension, which the checks force to equal P.GetDim(0):
        /// P of shape (m,n) is accepted only with E of shape (n,m). For example, P (2,3) needs E
        /// (3,2) and gives a length-2 result.
        /// </summary>
        public ExprMulParamDiagLeft(Parameter p, Expression e) : base(new int[]{e.GetDim(1)})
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

            int[]    Ei32   = ws.I32;
            long[]   Esp    = ws.I64;
            double[] Ecof   = ws.F64;

            int ND   = ws.Nd;
            int ELEM = ws.Nelem;
            int NNZ  = ws.Nnz;

            bool   hassp  = ws.Hassp;

            int    e_nz_ptr = ws.Ptr_base;
            int    cofidx_atom_count = ws.Ncodeatom;
            int    e_shape = ws.Shape_base;
            int    Esx   = ws.Sp_base;
            int    Eidxs = ws.Nidxs_base;
            int    Ecofb = ws.Cof_base;
            int    Econst = ws.Cconst_base;
            int    Ecodep = ws.Codeptr_base;
            int    Ecode  = ws.Code_base;

            // The shape is checked again on the evaluated E read from ws, since the offsets below
            // index E's data by this evaluated shape.
            if (ND != 2 || Ei32[e_shape] != P.GetDim(1) || Ei32[e_shape+1] != P.GetDim(0))
                throw new DimensionError("Invalid operand dimensions for multiplication");

            // Parameter stuff
            int    other_nnz = P.GetNumNonzero();
            int    xspi = xs.Alloci64(other_nnz);
            long[] xsp  = xs.I64;
            P.GetSp(xsp, xspi);
            int    rows = P.GetDim(0);
            int    cols = P.GetDim(1);

            // After the check, nzrows equals cols and nzcols equals rows. Both P and E use
            // row-major linear indexes, so row = index / width and column = index % width.
            int nzrows = Ei32[e_shape], nzcols = Ei32[e_shape+1];

            int xidxsi = xs.Alloci32(P.GetNumNonzero());
            int[] xidxs = xs.I32;
            P.GetAllIndexes(xidxs,xidxsi);

            /* 
               Structure of the final expression must be:
               for each output index
               .. for each parameter col with element
               .... emit one linear expression
               */

            if (hassp)
            {
                // Sparse expression

                // Expression elements ordered by column
                int inlinidxsp = xs.Alloci32(ELEM);
                int eptrb = xs.Alloci32(nzcols+1);
                int[] inv = xs.I32;
                {
                    // Counting sort of E's element positions by column. The block at eptrb first
                    // gets per-column counts shifted by one slot, a prefix sum turns them into
                    // column starts, and placement fills inlinidxsp. Example: nzcols=2 and E
                    // elements at linear 0,1,3 give counts [0,1,2], starts [0,1,3], and order 0 |
                    // 1,3. The sort is stable, so within a column the elements stay in ascending
                    // row order, which the inner merge relies on.
                    for (int j = 0; j < nzcols+1; ++j)
                        inv[eptrb+j] = 0;
                    
                    for (int j = 0; j < ELEM; ++j)
                        ++inv[(int)(eptrb+Esp[Esx+j] % nzcols+1)];

                    for (int j = 0; j < nzcols; ++j)
                        inv[eptrb+j+1] += inv[eptrb+j];
                    
                    for (int j = 0; j < ELEM; ++j)
                    {
                        long cc = Esp[Esx + j] % nzcols;
                        inv[inlinidxsp + inv[eptrb+cc]] = j;
                        ++inv[eptrb+cc];
                    }
                }

                // Count
                int    clistlen=0;
                int    nnz=0;
                int    ncode=0;
                {
                    // Outer merge. P's nonzeros are walked in row groups, where cend is the first
                    // linear index of the next row. E's sorted elements are walked in column
                    // groups. A group whose key is smaller than the other side's key is skipped
                    // whole. This needs P's sparsity to be ascending.
                    int ie=0, jp=0;

                    while (jp < other_nnz && ie < ELEM)
                    {
                        int  ei   = inv[inlinidxsp+ie];
                        long row  = xsp[xspi+jp] / cols;
                        long ecol = Esp[Esx+ei] % nzcols;
                        long cend = (row+1) * cols;
                        if (row < ecol)
                        {
                            for (; jp < other_nnz && xsp[xspi+jp] < cend; ++jp) {}
                        }
                        else if (ecol < row)
                        {
                            for (; ie < ELEM && Esp[Esx+inv[inlinidxsp+ie]] % nzcols == ecol; ++ie) {}
                        }
                        else
                        {
                            // On equal keys, both groups are delimited and then merged on P's
                            // column against E's row. Each match is the pair P[r,k] and E[k,r].
                            // hit makes row r one output entry, so clistlen counts distinct output
                            // rows.
                            int ie0 = ie, jp0 = jp;
                            for (; jp < other_nnz && xsp[xspi+jp] < cend; ++jp) {}
                            for (; ie < ELEM && Esp[Esx+inv[inlinidxsp+ie]] % nzcols == ecol; ++ie) {}

                            bool hit = false;
                            while (jp0 < jp && ie0 < ie)
                            {
                                long col  = xsp[xspi+jp0] % cols;
                                int  ej   = inv[inlinidxsp+ie0];
                                long erow = Esp[Esx+ej] / nzcols;
                                if (col < erow)
                                    ++jp0;
                                else if (col > erow)
                                    ++ie0;
                                else
                                {
                                    // Example: a matched E element with 2 terms whose code spans 5
                                    // atoms adds 2 to nnz and 5 + 8 = 13 to ncode.
                                    int ecl = Ei32[e_nz_ptr+ej+1] - Ei32[e_nz_ptr+ej];
                                    nnz += ecl;
                                    hit = true;
                                    if (cofidx_atom_count > 0)
                                        ncode += (Ei32[Ecodep+Ei32[e_nz_ptr+ej+1]] - Ei32[Ecodep+Ei32[e_nz_ptr+ej]]) + 4*ecl;
                                    else
                                        ncode += 3 * ecl;
                                    ++jp0; ++ie0;
                                }
                            }
                            // row is an output index

                            if (hit)
                                ++clistlen;
                        }
                    }
                }

                // Output entries are distinct rows, so clistlen cannot exceed rows. Equality means
                // every row is present, and the result can then be stored densely.
                int  elmshape = 1, elmlen = clistlen, elmnnz = nnz;
                bool elmhassp = clistlen < rows;

                rs.Alloc_expr(elmshape, elmlen, elmnnz, elmhassp, ncode);

                int    elmnzptr = rs.Ptr_base;
                int    elmnidxs_base = rs.Nidxs_base;
                // For a dense result, a temporary i64 block of elmlen slots is allocated so the
                // writing loop can store row indexes the same way in both cases. That block is
                // popped again at the end.
                int    elmsx = elmhassp ? rs.Sp_base : rs.Alloci64(elmlen);
                int    elmcof = rs.Cof_base;
                bool   elmhassp_v = rs.Hassp;
                int    elmshape_base = rs.Shape_base;
                int    elmcodeptr = rs.Codeptr_base;
                int    elmcode = rs.Code_base;
                int    elmconst = rs.Cconst_base;
                long[]  elm_nidxs = rs.I64;
                double[] elm_cof = rs.F64;
                int[]    ewsh = rs.I32;

                ewsh[elmnzptr] = 0;
                // nnz > 0 implies ncode > 0, because every term emits at least 3 atoms.
                if (nnz > 0)
                    ewsh[elmcodeptr] = 0;
                // The shape is rows even when fewer entries are stored; the sparsity block then
                // names the rows present.
                ewsh[elmshape_base] = rows;

                if (elmlen > 0)
                {
                    {
                        // This walk repeats the counting pass step for step. ip indexes output
                        // entries, ic terms and icode atoms, and these must end at clistlen, nnz
                        // and ncode to fit what Alloc_expr reserved.
                        int icode = 0, ip = 0, ic = 0, ie = 0, jp = 0;
                        while (jp < other_nnz && ie < ELEM)
                        {
                            int  ei   = inv[inlinidxsp+ie];
                            long row  = xsp[xspi+jp] / cols;
                            long ecol = Esp[Esx+ei] % nzcols;
                            long cend = (row+1) * cols;
                            if (row < ecol)
                            {
                                for (; jp < other_nnz && xsp[xspi+jp] < cend; ++jp) {}
                            }
                            else if (ecol < row)
                            {
                                for (; ie < ELEM && Esp[Esx+inv[inlinidxsp+ie]] % nzcols == ecol; ++ie) {}
                            }
                            else
                            {
                                int ie0 = ie, jp0 = jp;
                                for (; jp < other_nnz && xsp[xspi+jp] < cend; ++jp) {}
                                for (; ie < ELEM && Esp[Esx+inv[inlinidxsp+ie]] % nzcols == ecol; ++ie) {}

                                int hits = 0;
                                while (jp0 < jp && ie0 < ie)
                                {
                                    long col  = xsp[xspi+jp0] % cols;
                                    int  ej   = inv[inlinidxsp+ie0];
                                    long erow = Esp[Esx+ej] / nzcols;
                                    if (col < erow)
                                        ++jp0;
                                    else if (col > erow)
                                        ++ie0;
                                    else
                                    {
                                        int jc;

                                        for (jc=Ei32[e_nz_ptr+ej]; jc < Ei32[e_nz_ptr+ej+1]; ++jc)
                                        {
                                            elm_cof[elmcof + ic] = 0.0;
                                            elm_nidxs[elmnidxs_base + ic] = Esp[Eidxs + jc];
                                            // Per term the code is: push E's coefficient (CONST),
                                            // then E's own code and an ADD, then push the parameter
                                            // entry (VAR), then MUL. That is 3 atoms per term, or 4
                                            // plus E's atoms when E has code, which matches the
                                            // count above.
                                            ewsh[elmcode + icode] = Utils.Code.CONST;
                                            elm_cof[elmconst+icode] = Ecof[Ecofb + jc];
                                            ++icode;

                                            if (cofidx_atom_count > 0)
                                            {
                                                int capp, cit;
                                                for (cit = Ei32[Ecodep + jc], capp = Ei32[Ecodep + jc + 1]; cit < capp; ++cit)
                                                {
                                                    ewsh[elmcode + icode] = Ei32[Ecode + cit];
                                                    elm_cof[elmconst + icode] = Ecof[Econst + cit];
                                                    ++icode;
                                                }
                                                
                                                ewsh[elmcode + icode] = Utils.Code.ADD;
                                                ++icode;
                                            }
                                            
                                            ewsh[elmcode + icode] = Utils.Code.VAR;
                                            // jp0 is the matched nonzero's position in P's own
                                            // order, which was never reordered, so it indexes P's
                                            // value-index block at xidxsi directly.
                                            elm_cof[elmconst + icode] = inv[xidxsi + jp0];
                                            ++icode;

                                            ewsh[elmcode + icode] = Utils.Code.MUL;
                                            ++icode;

                                            ewsh[elmcodeptr + ic + 1] = icode;
                                            ++ic;
                                        }
                                        ++jp0;
                                        ++ie0;
                                        ++hits;
                                    }
                                }

                                // row is an output index            
                                if (hits > 0)
                                {
                                    // ptr[ip+1] = ic closes entry ip's term range. The row goes to
                                    // the sparsity block for a sparse result, or to the temporary
                                    // block for a dense one.
                                    elm_nidxs[elmsx + ip] = row;
                                    ewsh[elmnzptr + ip + 1] = ic;
                                    ++ip;
                                }
                            }
                        }
                    }
                }

                // For a dense result, the temporary block holding the row indexes is popped so
                // that only the allocated expression remains on rs.
                if (!elmhassp_v) rs.Popi64(clistlen);
                xs.Clear();
            }
            else
            {
                // Non-sparse expression
                int incodeptr = 0;
                int outnnz=0;
                int outlen=0;

                // Dense E: each nonzero of P at (row, col) pairs with E[col,row], found at linear
                // col*nzcols + row. Example with P (2,3) and E (3,2): P's nonzero at linear 4 is
                // row 1, col 1, and it pairs with E's element 1*2+1 = 3.
                int[] pidxs = xs.I32;
                long nnzwritten = 0;
                while (nnzwritten < other_nnz)
                {
                    long row = xsp[xspi+nnzwritten] / cols;
                    long cend = (row+1) * cols;
                    // havenext marks any row of P that has a nonzero. Every such row gets an
                    // output entry, even if the paired E elements hold no terms.
                    bool havenext = false;

                    for (; nnzwritten < other_nnz && xsp[xspi+nnzwritten] < cend; ++nnzwritten)
                    {
                        long col = xsp[xspi+nnzwritten] % cols;
                        long inlinidx = col * nzcols + row;
                        int cl = Ei32[e_nz_ptr + inlinidx+1] - Ei32[e_nz_ptr+inlinidx];
                        outnnz += cl;
                        havenext = true;
                        incodeptr += cofidx_atom_count > 0 ?
                            (Ei32[Ecodep+Ei32[e_nz_ptr+inlinidx+1]]-Ei32[Ecodep+Ei32[e_nz_ptr+inlinidx]]) + 4*cl :
                            3*cl;
                    }

                    if (havenext)
                        ++outlen;
                }

                int  elmshape = 1, elmlen = outlen;
                // outlen counts distinct rows of P with nonzeros, so equality with rows again
                // allows a dense result.
                bool elmhassp = outlen < rows;

                rs.Alloc_expr(elmshape, elmlen, outnnz,elmhassp, incodeptr);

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
                ewsh[elmshape_base] = rows;

                // The second pass restarts nnzwritten at zero and follows the same row grouping as
                // the count, so output entries come out in ascending row order.
                int ic=0,ip=0,icode=0;
                nnzwritten = 0;
                int j;

                while (nnzwritten < other_nnz)
                {
                    long row = xsp[xspi+nnzwritten] / cols;
                    long cend = (row+1) * cols;

                    bool havenext = false;
                    for (; nnzwritten < other_nnz && xsp[xspi+nnzwritten] < cend; ++nnzwritten)
                    {
                        long col = xsp[xspi+nnzwritten] % cols;
                        long inlinidx = col * nzcols + row;

                        for (j=Ei32[e_nz_ptr+inlinidx]; j < Ei32[e_nz_ptr+inlinidx+1]; ++j)
                        {
                            elm_cof[elmcof+ic] = 0.0;
                            elm_nidxs[elmnidxs_base + ic] = Esp[Eidxs+j];
                            
                            ewsh[elmcode+icode] = Utils.Code.CONST;
                            elm_cof[elmconst+icode] = Ecof[Ecofb+j];
                            ++icode;

                            if (cofidx_atom_count > 0)
                            {
                                int capp,cit;
                                for (cit=Ei32[Ecodep+j],capp=Ei32[Ecodep+j+1]; cit<capp;++cit)
                                {
                                    ewsh[elmcode+icode] = Ei32[Ecode + cit];
                                    elm_cof[elmconst+icode] = Ecof[Econst + cit];
                                    ++icode;
                                }

                                ewsh[elmcode+icode] = Utils.Code.ADD;
                                ++icode;
                            }
                        
                            ewsh[elmcode+icode] = Utils.Code.VAR;
                            // nnzwritten is the nonzero's position in P, so it indexes P's
                            // value-index block.
                            elm_cof[elmconst+icode] = pidxs[xidxsi + nnzwritten];
                            ++icode;

                            ewsh[elmcode+icode] = Utils.Code.MUL;
                            ++icode;

                            ewsh[elmcodeptr+ic+1] = icode;
                            
                            ++ic;
                        }

                        havenext = true;
                    }

                    // row is an output index            
                    if (havenext)
                    {
                        // Entry ip ends at term ic, and its output index is the parameter row.
                        elm_nidxs[elmsx + ip] = row;
                        ewsh[elmnzptr + ip+1] = ic;
                        ++ip;
                    }
                }

                // For a dense result, the temporary block of row indexes is popped from rs; xs is
                // then cleared of all scratch data.
                if (!elmhassp_v) rs.Popi64(outlen);
                xs.Clear();
            }
        }

        public override string ToString()
        {
            return new evnerel.fusion.Utils.StringBuffer().A("ExprMulParamDiagLeft(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
        }
    }
}
