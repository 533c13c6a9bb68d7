/*
 * Builds the scalar inner product of an expression E with a parameter P of the same shape. Each
 * resulting term keeps a variable of E and gets a coefficient program that combines E's
 * coefficient (plus E's own coefficient code, if any) with the matching parameter entry. Eval
 * first evaluates E onto ws and pops it, then copies P's sparsity pattern and value indexes into
 * scratch blocks on xs. A counting pass pairs E's elements with P's nonzeros to size the output. A
 * second pass over the same pairs writes one scalar element on rs, and the final checks compare
 * the written totals against those counts.
 */
namespace evnerel.fusion
{
    public class ExprDotParam : BaseExpression
    {
        private Expression E;
        private Parameter P;

        /// <summary>
        /// The empty base shape makes the result a scalar. The checks reject operands whose number
        /// of dimensions or any single dimension differs, for example P of shape (3,2) against E of
        /// shape (2,3).
        /// </summary>
        public ExprDotParam(Parameter p, Expression e) : base( new int[]{ })
        {
            P = p;
            E = e;

            if (p.GetND() != e.GetND())
                throw new DimensionError("Mismatching operand dimensions");

            for (int i = 0, n = p.GetND(); i < n; ++i)
                if (p.GetDim(i) != e.GetDim(i))
                    throw new DimensionError("Mismatching operand dimensions");
        }

        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // Because the arguments are passed in (rs, ws, xs) order, E's result lands on this
            // method's ws and this method's rs serves as E's work stack. Pop_expr then exposes the
            // header fields and base offsets that are read below.
            E.Eval(ws, rs, xs);
            ws.Pop_expr();

            int[]    Ei32   = ws.I32;
            long[]   Esp    = ws.I64;
            double[] Ecof   = ws.F64;

            int    ND=ws.Nd, ELEM=ws.Nelem, NNZ = ws.Nnz;
            bool   hassp   = ws.Hassp;

            int    e_nz_ptr = ws.Ptr_base;
            int    cofidx_atom_count = ws.Ncodeatom;
            int    e_shape = ws.Shape_base;
            int    Esx     = ws.Sp_base;
            int    Eidxs   = ws.Nidxs_base;
            int    Ecofb   = ws.Cof_base;
            int    Econst  =  ws.Cconst_base;
            int    Ecodep  = ws.Codeptr_base;
            int    Ecode   = ws.Code_base;


            // Parameter stuff
            int    other_nnz  =  P.GetNumNonzero();
            // Position k in the sparsity block at xspi and in the index block at xidxsi refers to
            // the same nonzero of P, so one counter can address both.
            int    xspi  = xs.Alloci64(other_nnz);
            P.GetSp(xs.I64, xspi);
            int    xidxsi = xs.Alloci32(P.GetNumNonzero());
            int[]  xidxs = xs.I32;
            P.GetAllIndexes(xidxs,xidxsi);
            long[] xsp   = xs.I64;

            int ncode    = 0;
            int nnz      = 0;
            int nextcode = 0;

            int j, jnit;

            // With sparse E, the two sparsity lists are merged: the side with the smaller index
            // advances, and equal indexes pair E's element with P's nonzero. This relies on both
            // lists being ascending. A P nonzero with no stored E element contributes nothing.
            if (hassp)
            {
                int aptr, jp;
                aptr = 0; jp = 0;
                while (jp < ELEM && aptr < other_nnz)
                {
                    if (Esp[Esx+jp] < xsp[xspi+aptr])
                        ++jp;
                    else if (Esp[Esx+jp] > xsp[xspi+aptr])
                        ++aptr;
                    else
                    {
                        // Element jp of E owns terms ptr[jp] to ptr[jp+1]-1. Without code, for
                        // example, two terms give nnz += 2 and ncode += 6.
                        int nfill = Ei32[e_nz_ptr+jp+1] - Ei32[e_nz_ptr+jp];
                        nnz += nfill;
                        ncode += cofidx_atom_count > 0 ?
                            (Ei32[Ecodep+Ei32[e_nz_ptr+jp+1]] - Ei32[Ecodep+Ei32[e_nz_ptr+jp]]) + 4*nfill : 3*nfill;
                        ++jp;++aptr;
                    }
                }
            }
            else
            {
                // Dense E stores every element, so P's sparsity index is used directly as E's
                // element index. Example: P has nonzeros at 0 and 2, E's element 0 holds 2 terms
                // and element 2 holds 1, and there is no code, so nnz = 3 and ncode = 9.
                for (j = 0, jnit = other_nnz; j < jnit; ++j)
                    nnz += Ei32[e_nz_ptr + xsp[xspi + j]+1] - Ei32[e_nz_ptr + xsp[xspi + j]];
                if (cofidx_atom_count > 0)
                    for (j = 0, jnit = other_nnz; j < jnit; ++j)
                        ncode += (Ei32[Ecodep+Ei32[e_nz_ptr+xsp[xspi+j]+1]] - Ei32[Ecodep+Ei32[e_nz_ptr+xsp[xspi+j]]]) + 4*(Ei32[e_nz_ptr+xsp[xspi+j]+1] - Ei32[e_nz_ptr+xsp[xspi+j]]);
                else
                    for (j = 0, jnit = other_nnz; j < jnit; ++j)
                        ncode += 3 * (Ei32[e_nz_ptr+xsp[xspi+j]+1] - Ei32[e_nz_ptr+xsp[xspi+j]]);
            }

            long shapesz = 1;

            for (int sdim = 0; sdim < ND; ++sdim)
                shapesz *= Ei32[e_shape+sdim];

            int  elmshape = 0, elmlen = 1, elmnnz = nnz;
            bool elmhassp = false;

            // The arguments ask for zero dimensions, one element and no sparsity, so every
            // collected term belongs to that single element and its ptr pair is just 0 and nnz.
            rs.Alloc_expr(elmshape, elmlen, elmnnz,
                          elmhassp, ncode);

            int   elmnzptr = rs.Ptr_base;
            int   elmnidxs_base = rs.Nidxs_base;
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
            ewsh[elmnzptr+1] = nnz;

            // codeptr[0] is written only when there is code. Each term then records its end offset
            // at codeptr[inz+1].
            if (ncode > 0)
                ewsh[elmcodeptr] = 0;

            int i, iit;

            if (hassp)
            {
                int aptr, jp, inz, elmi;

                inz=0;nextcode=0;elmi=0;

                aptr = 0; jp = 0;
                while (jp < ELEM && aptr < other_nnz)
                {
                    if (Esp[Esx+jp] < xsp[xspi+aptr])
                        ++jp;
                    else if (Esp[Esx+jp] > xsp[xspi+aptr])
                        ++aptr;
                    else
                    {
                        for (j = Ei32[e_nz_ptr+jp], jnit = Ei32[e_nz_ptr+jp+1]; j < jnit; ++j)
                        {
                            elm_nidxs[elmnidxs_base+inz] = Esp[Eidxs+j];
                            // E's coefficient is not kept in the term's own coefficient slot,
                            // which gets 0.0; the value moves into the CONST atom below.
                            elm_cof[elmcof+inz] = 0.0;

                            // Per term the code is CONST (E coefficient), optional E code plus ADD,
                            // VAR (parameter value index), then MUL. This matches the 3 or 4+atoms
                            // count.
                            ewsh[elmcode+nextcode] = Utils.Code.CONST;
                            elm_cof[elmconst+nextcode] = Ecof[Ecofb+j];
                            ++nextcode;

                            if (cofidx_atom_count > 0)
                            {
                                int capp,cit;
                                // E's codeptr indexes Ecode and Econst in step, so each copied
                                // atom keeps its own constant.
                                for (cit=Ei32[Ecodep + j], capp = Ei32[Ecodep + j + 1]; cit<capp; ++cit)
                                {
                                    ewsh[elmcode+nextcode] = Ei32[Ecode+cit];
                                    elm_cof[elmconst+nextcode] = Ecof[Econst+cit];
                                    ++nextcode;
                                }
                            
                                ewsh[elmcode+nextcode] = Utils.Code.ADD;
                                ++nextcode;
                            }
                        
                            ewsh[elmcode+nextcode] = Utils.Code.VAR;
                            // The constant slot of the VAR atom carries the value index of the
                            // matched nonzero of P (position aptr), stored as a double.
                            elm_cof[elmconst+nextcode] = xidxs[xidxsi+aptr];
                            ++nextcode;
                        
                            ewsh[elmcode+nextcode] = Utils.Code.MUL;
                            ++nextcode;

                            // Term k's atoms span codeptr[k] to codeptr[k+1]-1, so this entry
                            // closes the term just written.
                            ewsh[elmcodeptr+inz+1] = nextcode;

                            ++inz;
                        }

                        ++jp;++aptr;
                    }
                }
                ++elmi;

                if (elmi != elmlen) throw new UnexpectedError("Internal: broken elmi");
                // These checks compare the writing pass with the counting pass. Any divergence in
                // how the two pair elements shows up here as UnexpectedError instead of as an
                // expression whose totals disagree with its allocation.
                if (inz != nnz) throw new UnexpectedError("Internal: broken nzi");
                if (nextcode != ncode) throw new UnexpectedError("Internal: broken codei");
            }
            else
            {
                int inz;
                inz=0;nextcode=0;
                for (i = 0, iit = other_nnz; i < iit; ++i)
                {
                    // In the dense case, the i-th nonzero of P selects E's element at its sparsity
                    // index and supplies value index xidxs[i].
                    long idx = xsp[xspi + i];
                    for (j = Ei32[e_nz_ptr+idx], jnit = Ei32[e_nz_ptr+idx+1]; j < jnit; ++j)
                    {
                        elm_nidxs[elmnidxs_base+inz] = Esp[Eidxs+j];
                        elm_cof[elmcof+inz] = 0.0;

                        ewsh[elmcode+nextcode] = Utils.Code.CONST;
                        elm_cof[elmconst+nextcode] = Ecof[Ecofb+j];
                        ++nextcode;

                        if (cofidx_atom_count > 0)
                        {
                            int capp,cit;
                            for (cit=Ei32[Ecodep + j], capp=Ei32[Ecodep + j + 1]; cit<capp; ++cit)
                            {
                                ewsh[elmcode+nextcode] = Ei32[Ecode+cit];
                                elm_cof[elmconst+nextcode] = Ecof[Econst+cit];
                                ++nextcode;
                            }
                        
                            ewsh[elmcode+nextcode] = Utils.Code.ADD;
                            ++nextcode;
                        }
                        
                        ewsh[elmcode+nextcode] = Utils.Code.VAR;
                        elm_cof[elmconst+nextcode] = xidxs[xidxsi+i];
                        ++nextcode;
                        
                        ewsh[elmcode+nextcode] = Utils.Code.MUL;
                        ++nextcode;

                        ewsh[elmcodeptr+inz+1] = nextcode;

                        ++inz;
                    }
                }

                if (inz != nnz) throw new UnexpectedError("Internal: invalid nzi");
                if (nextcode != ncode) throw new UnexpectedError("Internal: invalid codei");
            }

            // Clear drops the scratch blocks that were allocated on xs at the start of Eval.
            xs.Clear();
        }

        public override string ToString()
        {
            return new evnerel.fusion.Utils.StringBuffer().A("ExprDotParam(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
        }
    }
}
