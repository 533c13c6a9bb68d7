/*
 * Builds the element-wise product of a parameter and an expression that have the same shape. Only
 * positions where both have a nonzero appear in the result. Eval evaluates the operand onto ws,
 * counts the result size in one pass, allocates the result on rs, then fills it in a second pass
 * that visits entries in the same order, and finally checks the filled counts against the counted
 * ones. Each output term keeps the operand term's variable index and gets a plain coefficient of
 * zero; the scaling lives in a code sequence of CONST, the term's own code plus ADD, then VAR
 * holding a parameter index, then MUL. xs holds the parameter's sparsity and index lists and is
 * cleared at the end.
 */
using System;

namespace evnerel
{
namespace fusion
{
    public class ExprMulParamElem : BaseExpression {
        private Expression E;
        private Parameter P;

        /// <summary>
        /// The result takes the operand's shape; a DimensionError is thrown unless the rank and
        /// every dimension match the parameter exactly.
        /// </summary>
        public ExprMulParamElem(Parameter p, Expression e)
            : base(e.GetShape()) {
            this.P = p;
            this.E = e;
            if (p.GetND() != e.GetND())
                throw new DimensionError("Mismatching operand dimensions");
            for (int i = 0, n = p.GetND(); i < n; ++i) {
                if (p.GetDim(i) != e.GetDim(i))
                    throw new DimensionError("Mismatching operand dimensions");
            }
        }

        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
            // Evaluating with ws as the result stack and rs as work leaves the operand on ws.
            // Pop_expr then exposes the offsets read below, all of which index into the shared
            // ws.I32, ws.I64 and ws.F64 arrays.
            E.Eval(ws, rs, xs); ws.Pop_expr();
            int[] 
                subi  = ws.I32;
            var     subj  = ws.I64;
            double[] cof  = ws.F64;
            var dim_n     = ws.Nd;
            var nelem     = ws.Nelem;
            var nnz       = ws.Nnz;
            var hassp     = ws.Hassp;
            var ptr_base  = ws.Ptr_base;
            var code_atom = ws.Ncodeatom;
            var dim_base  = ws.Shape_base;
            var idx_base  = ws.Sp_base;
            var idxs_base = ws.Nidxs_base;
            var cof_base  = ws.Cof_base;
            var cconst_base = ws.Cconst_base;
            var codeptr_base = ws.Codeptr_base;
            var code_base = ws.Code_base;

            var Psp  = P.GetNumNonzero();
            // Psp_ is the offset in xs.I64 of the parameter's nonzero linear indices, and Pidxs_
            // is the offset in xs.I32 of its parameter indices. The merge below relies on the
            // sparsity list being ascending.
            var Psp_ = xs.Alloci64(Psp); P.GetSp(xs.I64, Psp_);
            var Pidxs_ = xs.Alloci32(P.GetNumNonzero()); P.GetAllIndexes(xs.I32, Pidxs_);
            var Psp_sub = xs.I64;
            var Pidxs   = xs.I32;

            var newdim_n = dim_n;
            
            var newdimnz = 0;
            var newdimelem = 0;
            var newdimcode = 0;

            // With a sparse operand, a two-pointer merge walks the operand's element indices and
            // the parameter's indices, and only equal indices contribute. For example, operand
            // elements at 1,4,7 and parameter nonzeros at 4,5,7 match at 4 and 7, which gives
            // newdimelem = 2.
            if (hassp) {
                for (int i = 0, j = 0; i < nelem && j < Psp; ) {
                    if (subj[idx_base + i] < Psp_sub[Psp_ + j]) i++;
                    else if (subj[idx_base + i] > Psp_sub[Psp_ + j]) j++;
                    else {
                        var n = subi[ptr_base + i + 1] - subi[ptr_base + i];
                        newdimnz += n;
                        // Each term gets CONST and VAR and MUL (3 words), plus its copied code and
                        // an ADD when code atoms exist (4 words plus copied code). For example, 2
                        // terms with 5 copied words give 5 + 8 = 13.
                        newdimcode += code_atom > 0 ? (subi[codeptr_base + subi[ptr_base + i + 1]] -
                                                       subi[codeptr_base + subi[ptr_base + i]]) + 4 * n : 3 * n;
                        ++newdimelem; ++i; ++j;
                    }
                }
            } else {
                // With a dense operand, the element position equals the linear index, so each
                // parameter nonzero t selects operand element t directly and yields exactly one
                // result element.
                newdimelem = Psp;
                for (var tidx = 0; tidx < Psp; ++tidx)
                {
                    newdimnz += (subi[ptr_base + Psp_sub[Psp_ + tidx] + 1] - subi[ptr_base + Psp_sub[Psp_ + tidx]]);
                }
                if (code_atom > 0) 
                {
                    for (var tidx = 0; tidx < Psp; ++tidx)
                    {
                        var n = (subi[ptr_base + Psp_sub[Psp_ + tidx] + 1] - subi[ptr_base + Psp_sub[Psp_ + tidx]]);
                        newdimcode += subi[codeptr_base + subi[ptr_base + Psp_sub[Psp_ + tidx]+1]] -
                                      subi[codeptr_base + subi[ptr_base + Psp_sub[Psp_ + tidx]]] + 4 * n;
                    }
                } 
                else 
                {
                    for (var tidx = 0; tidx < Psp; ++tidx)
                        newdimcode += 3 * (subi[ptr_base + Psp_sub[Psp_ + tidx] + 1] - subi[ptr_base + Psp_sub[Psp_ + tidx]]);
                }
            }

            // The shape size is built as a long, so the product of the dimensions does not
            // overflow int. If there are fewer elements than positions, the result is sparse; for
            // example, 4 matches in a 2x3 shape give nel_sp = true.
            long nshapesize = 1;

            for (int i = 0;i < dim_n;++i) nshapesize *= subi[dim_base + i];
            bool nel_sp = newdimelem < nshapesize;
            
            rs.Alloc_expr(newdim_n, newdimelem, newdimnz, nel_sp, newdimcode);

            var iptrb = rs.Ptr_base;
            var iidxb = rs.Nidxs_base;
            // A dense result has no sparsity slot on rs, so a temporary I64 block is taken to let
            // both fill loops write element indices the same way. The block is popped again before
            // returning.
            var idxb = nel_sp ? rs.Sp_base : rs.Alloci64(newdimelem);
            var valb = rs.Cof_base;
            var hasspb = rs.Hassp;
            var dimb = rs.Shape_base;
            var codeptrb = rs.Codeptr_base;
            var codeb = rs.Code_base;
            var cconstb = rs.Cconst_base;
            var   subk = rs.I64;
            var      cofk = rs.F64;
            var     subik = rs.I32;
            
            for (int i = 0; i < dim_n; ++i) 
                subik[dimb + i] = subi[dim_base + i];
            
            // The pointer arrays are cumulative and start at zero. A code pointer array exists
            // only when some code is produced.
            subik[iptrb] = 0;

            if (newdimcode > 0) {
                subik[codeptrb] = 0;
            }

            // This fill merge must match the counting merge step for step, otherwise the three
            // checks after the loop fail.
            if (hassp) {
                var termi = 0; var nzi = 0; var codei = 0; var elmi = 0;
                for (int i = 0, j = 0; i < nelem && j < Psp; ) {
                    if (subj[idx_base + i] < Psp_sub[Psp_ + j]) ++i;
                    else if (subj[idx_base + i] > Psp_sub[Psp_ + j]) ++j;
                    else {
                        for (int k1 = subi[ptr_base + i], k2 = subi[ptr_base + i + 1]; k1 < k2; ++k1) {
                            subk[iidxb + termi] = subj[idxs_base + k1];
                            // The plain coefficient is zero; the operand's coefficient is carried
                            // instead as the constant of the CONST code entry.
                            cofk[valb + termi] = 0.0;
                            subik[codeb + codei++] = Utils.Code.CONST;
                            cofk[cconstb + codei - 1] = cof[cof_base + k1];
                            if (code_atom > 0) {
                                for (var k3 = subi[codeptr_base + k1]; k3 < subi[codeptr_base + k1 + 1]; ++k3) {
                                    subik[codeb + codei++] = subi[code_base + k3];
                                    cofk[cconstb + codei - 1] = cof[cconst_base + k3];
                                }
                                subik[codeb + codei++] = Utils.Code.ADD;
                            }
                            subik[codeb + codei++] = Utils.Code.VAR;
                            // The constant slot of the VAR entry holds the parameter index of the
                            // j-th parameter nonzero, which is the one matched here.
                            cofk[cconstb + codei - 1] = Pidxs[Pidxs_ + j];
                            subik[codeb + codei++] = Utils.Code.MUL;
                            // The code pointer after term termi records where that term's code
                            // ends.
                            subik[codeptrb + termi + 1] = codei;
                            nzi++; termi++;
                            
                        }
                        subk[idxb + elmi] = subj[idx_base + i];
                        subik[iptrb + elmi + 1] = nzi;
                        ++elmi;

                        ++i; ++j;
                    }
                }
                // These checks compare the fill counts with the sizes passed to Alloc_expr, so a
                // mismatch between the two passes raises an error instead of leaving a malformed
                // result.
                if (elmi != newdimelem) throw new UnexpectedError("Internal: broken elmi");
                if (nzi != newdimnz) throw new UnexpectedError("Internal: broken nzi");
                if (codei != newdimcode) throw new UnexpectedError("Internal: broken codei");


            } else {
                var numnz = 0; var numsp = 0; var numcode = 0;
                for (int itt = 0; itt < Psp; ++itt) {
                    var t = Psp_sub[Psp_ + itt];
                    for (int k1 = subi[ptr_base + t], k2 = subi[ptr_base + t + 1]; k1 < k2; ++k1) {
                        subk[iidxb + numnz] = subj[idxs_base + k1];
                        cofk[valb + numnz] = 0.0;
                        subik[codeb + numcode++] = Utils.Code.CONST;
                        cofk[cconstb + numcode - 1] = cof[cof_base + k1];
                        if (code_atom > 0) {
                            for (var k3 = subi[codeptr_base + k1]; k3 < subi[codeptr_base + k1 + 1]; ++k3) {
                                subik[codeb + numcode++] = subi[code_base + k3];
                                cofk[cconstb + numcode - 1] = cof[cconst_base + k3];
                            }
                            subik[codeb + numcode++] = Utils.Code.ADD;
                        }
                        subik[codeb + numcode++] = Utils.Code.VAR;
                        cofk[cconstb + numcode - 1] = Pidxs[Pidxs_ + itt];
                        subik[codeb + numcode++] = Utils.Code.MUL;
                        subik[codeptrb + numnz + 1] = numcode;
                        ++numsp;
                        ++numnz;
                    }
                    // In the dense-operand fill, the element index is the parameter's linear index
                    // t, in the ascending order of the parameter's sparsity list.
                    subk[idxb + itt] = t;
                    subik[iptrb + itt + 1] = numsp;
                }
                if (newdimcode != numcode) throw new UnexpectedError("Internal! Invalid code list result");
             }

             // This releases the temporary index block taken for a dense result.
             if (!hasspb) rs.Popi64(newdimelem);

             xs.Clear();
        }
    
        public override String ToString() {
            return new Utils.StringBuffer().A("ExprMulParamElem(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
        }
    }
}
}
