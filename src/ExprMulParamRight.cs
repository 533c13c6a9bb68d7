/*
 * Builds the matrix product of a 2-D expression E of size k1×k2 and a 2-D parameter P of size
 * k2×num3, giving a k1×num3 expression. Eval evaluates E onto ws, counting-sorts P's nonzeros by
 * column into perm, then sizes the result for one of three cases: both dense, only P sparse, or E
 * sparse. The dense-E fill walks rows of E and then columns of P, while the sparse-E fill merges
 * each row of E with each column of P. Terms keep the E term's variable index, get a zero plain
 * coefficient, and carry the code CONST, copied code, ADD, VAR, MUL, with VAR holding a parameter
 * index.
 */
using System;

namespace evnerel
{
namespace fusion
{
    public class ExprMulParamRight : BaseExpression {
        private Expression E;
        private Parameter P;

        /// <summary>
        /// The shape is the expression's rows by the parameter's columns. Both operands must be
        /// 2-D, and P's row count must equal E's column count.
        /// </summary>
        public ExprMulParamRight(Expression e, Parameter p)
            : base(new int[] { (e.GetDim(0)), p.GetDim(1) }) {
            this.P = p;
            this.E = e;
            if (p.GetND() != 2 || e.GetND() != 2)
                throw new DimensionError("Invalid operand dimensions for multiplication");
            if (p.GetDim(0) != e.GetDim(1))
                throw new DimensionError("Mismatching operand dimensions");
        }

        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {

            E.Eval(ws, rs, xs); ws.Pop_expr();
            int[] subi  = ws.I32;
            var subj    = ws.I64;
            double[] cof  = ws.F64;
            var dim_n   = ws.Nd;
            var enelem  = ws.Nelem;
            var cof_nz  = ws.Nnz;
            var hassp   = ws.Hassp;
            var ptr_base = ws.Ptr_base;
            var code_atom = ws.Ncodeatom;
            var dim_base = ws.Shape_base;
            var idx_base = ws.Sp_base;
            var idxs_base = ws.Nidxs_base;
            var cof_base = ws.Cof_base;
            var cconst_base = ws.Cconst_base;
            var codeptr_base = ws.Codeptr_base;
            var code_base = ws.Code_base;

            // This repeats the check against the shape that the evaluated E actually has.
            if (dim_n != 2 || P.GetDim(0) != subi[dim_base + 1])
                throw new DimensionError("Mismatching operand dimensions");

            var k1 = subi[dim_base];
            var k2 = subi[dim_base + 1];

            var num3 = P.GetDim(1);
            var Psp = P.GetNumNonzero();
            // Pidxs_, perm and bit are all blocks of the same xs.I32 array, which is why they are
            // read through Pidxs below. Psp_ lies in xs.I64.
            var Pidxs_ = xs.Alloci32(P.GetNumNonzero()); P.GetAllIndexes(xs.I32, Pidxs_);
            var perm = xs.Alloci32(Psp);
            var Psp_ = xs.Alloci64(Psp); P.GetSp(xs.I64, Psp_);
            var bit = xs.Alloci32(num3 + 1);
            var Pidxs = xs.I32;
            var Psp_sub = xs.I64;

            // order the nonzeros of the parameter by column
            for (var itt = 0; itt < num3 + 1; ++itt) Pidxs[bit + itt] = 0;
            // This counting-sorts P's nonzeros by column, using bit as per-column offsets and perm
            // as the sorted positions. The sort is stable, so rows stay ascending within a column
            // when P's list is row-major. For example, with num3=2 and linear indices 0,1,2 the
            // columns are 0,1,0, which gives perm = [0,2,1].
            for (var itt = 0; itt < Psp; ++itt) ++Pidxs[bit + (int)(Psp_sub[Psp_ + itt] % num3) + 1];
            for (var itt = 0; itt < num3; ++itt) Pidxs[bit + itt + 1] += Pidxs[bit + itt];
            for (var itt = 0; itt < Psp; ++itt) {
                Pidxs[perm + Pidxs[bit + (int)(Psp_sub[Psp_ + itt] % num3)]] = itt;
                ++Pidxs[bit + (int)(Psp_sub[Psp_ + itt] % num3)];
            }

            var nelem = 0; var nnz = 0; var ncode = 0;

            // When both are dense, each E term is reused once per column of P. For example, k1=2,
            // cof_nz=4 and num3=3 give nnz=12, nelem=6, and 36 code words without code.
            if (!P.IsSparse() && !hassp) {
                nnz = cof_nz * num3;
                nelem = k1 * num3;
                ncode = code_atom > 0
                    ? (code_atom + cof_nz * 4) * num3
                    : cof_nz * num3 * 3;
            }
            else if (!hassp) 
            {
                // For a dense E with a sparse P, each nonzero (irow, jcol) of P pulls E[ii, irow]
                // from every row ii. The dense E stores that element at ii*k2+irow. Every column
                // of P that has a nonzero adds k1 elements.
                var ij = 0;
                while (ij < Psp) {
                    var jcol = Psp_sub[Psp_ + Pidxs[perm + ij]] % num3;
                    for (; ij < Psp && Psp_sub[Psp_ + Pidxs[perm + ij]] % num3 == jcol; ++ij) {
                        var irow = Psp_sub[Psp_ + Pidxs[perm + ij]] / num3;
                        for (var ii = 0; ii < k1; ++ii) {
                            var jj = ii * k2 + irow;
                            var pp = subi[ptr_base + jj + 1] - subi[ptr_base + jj];

                            nnz += pp;
                            ncode += (code_atom > 0) ? ((subi[codeptr_base + subi[ptr_base + jj + 1]] - subi[codeptr_base + subi[ptr_base + jj]]) +  pp * 4)
                                : (pp * 3);
                        }
                    }
                    nelem += k1;
                }
            } 
            else
            {
                // When E is sparse, its elements are taken row-major. it0..it spans row i1, and
                // each column group of P is merged with it by comparing E's column with P's row.
                // An element is counted only when some pair matches.
                var it = 0;
                while (it < enelem) {
                    var i1 = subj[idx_base + it] / k2;
                    var it0 = it;
                    for (var rowend = (i1 + 1) * k2; it < enelem && subj[idx_base + it] < rowend; ++it) ;

                    var kk = 0;
                    while (kk < Psp) {
                        var jcol = Psp_sub[Psp_ + Pidxs[perm + kk]] % num3;
                        var kk0 = kk;
                        for (; kk < Psp && jcol == Psp_sub[Psp_ + Pidxs[perm + kk]] % num3; ++kk) ;

                        var innz = 0;
                        var pj = kk0;
                        var iit = it0;
                        while (iit < it && pj < kk) {
                            var ecol = subj[idx_base + iit] % k2;
                            var prow = Psp_sub[Psp_ + Pidxs[perm + pj]] / num3;

                            if (ecol < prow)
                                iit += 1;
                            else if (ecol > prow)
                                pj += 1;
                            else {
                                var tmp = subi[ptr_base + iit + 1] - subi[ptr_base + iit];
                                nnz += tmp;
                                ncode += (code_atom > 0) ? (subi[codeptr_base + subi[ptr_base + iit + 1]] - subi[codeptr_base + subi[ptr_base + iit]] + tmp * 4)
                                                           : (tmp * 3);
                                iit += 1; pj += 1; innz += 1;
                            }
                        }
                        if (innz > 0) ++nelem;
                    }
                }
            }

            int ist = 2;
            // The result is sparse when fewer than k1*num3 elements were counted.
            var spout = nelem < num3 * k1;
            rs.Alloc_expr(ist, nelem, nnz, spout, ncode);

            var iptrb = rs.Ptr_base;
            var iidxb = rs.Nidxs_base;
            // A dense result has no sparsity slot, so a temporary I64 block holds the element
            // indices until it is popped after the fill.
            var idxb = spout ? rs.Sp_base : rs.Alloci64(nelem);
            var valb = rs.Cof_base;
            var hasspb = rs.Hassp;
            var dimb = rs.Shape_base;
            var codeptrb = rs.Codeptr_base;
            var codeb = rs.Code_base;
            var cconstb = rs.Cconst_base;
            var subz = rs.I64;
            var cofz = rs.F64;
            var subiz = rs.I32;

            subiz[iptrb] = 0;
            if (ncode > 0) {
                subiz[codeptrb] = 0;
            }

            subiz[dimb] = k1; subiz[dimb + 1] = num3;

            var ncode1 = 0; var nelem1 = 0; var nnz1 = 0;

            // The dense-E fill runs rows outer and columns inner, while the case-2 count ran
            // columns outer. Only the totals are compared, so the different order still passes the
            // checks. Element indices come out ascending because perm orders the columns.
            if (!hassp) {
                for (var ii = 0; ii < k1; ++ii) {
                    var kphi = 0;
                    while (kphi < Psp) {
                        var phit = kphi;
                        var jcol = Psp_sub[Psp_ + Pidxs[perm + kphi]] % num3;
                        for (; kphi < Psp && jcol == Psp_sub[Psp_ + Pidxs[perm + kphi]] % num3; ++kphi) ;

                        for (var kk = phit; kk < kphi; ++kk) {
                            var irow = Psp_sub[Psp_ + Pidxs[perm + kk]] / num3;
                            var pp = ii * k2 + irow;
                            // The parameter index is looked up through perm, because kk counts
                            // positions in column order rather than in P's original order.
                            var pidx = Pidxs[Pidxs_ + Pidxs[perm + kk]];

                            for (int ptr = subi[ptr_base + pp], end = subi[ptr_base + pp + 1]; ptr < end; ++ptr) {
                                subz[iidxb + nnz1] = subj[idxs_base + ptr];
                                cofz[valb + nnz1] = 0.0;
                                subiz[codeb + ncode1] = Utils.Code.CONST;
                                cofz[cconstb + ncode1] = cof[cof_base + ptr];
                                ++ncode1;
                                if (code_atom > 0) {
                                    for (int k3 = subi[codeptr_base + ptr], kend = subi[codeptr_base + ptr + 1]; k3 < kend; ++k3) {
                                        subiz[codeb + ncode1] = subi[code_base + k3];
                                        cofz[cconstb + ncode1] = cof[cconst_base + k3];
                                        ++ncode1;
                                    }
                                    subiz[codeb + ncode1] = Utils.Code.ADD;
                                    ++ncode1;
                                }
                                subiz[codeb + ncode1] = Utils.Code.VAR;
                                cofz[cconstb + ncode1] = pidx;
                                ++ncode1;
                                subiz[codeb + ncode1] = Utils.Code.MUL;
                                ++ncode1;
                                subiz[codeptrb + nnz1 + 1] = ncode1;
                                ++nnz1;
                            }
                        }

                        subiz[iptrb + nelem1 + 1] = nnz1;
                        subz[idxb + nelem1] = ii * num3 + jcol;
                        ++nelem1;
                    }
                }
            } else {
                // The sparse-E fill repeats the counting merge, so nelem1, nnz1 and ncode1 end
                // equal to the allocated sizes.
                var it = 0;
                while (it < enelem) {
                    var i1 = subj[idx_base + it] / k2;
                    var it0 = it;
                    for (var rowend = (i1 + 1) * k2; it < enelem && subj[idx_base + it] < rowend; ++it) ;

                    var kk = 0;
                    while (kk < Psp) {
                        var jcol = Psp_sub[Psp_ + Pidxs[perm + kk]] % num3;
                        var kk0 = kk;
                        for (; kk < Psp && jcol == Psp_sub[Psp_ + Pidxs[perm + kk]] % num3; ++kk) ;

                        var innz = 0;
                        var pj = kk0;
                        var iit = it0;
                        while (iit < it && pj < kk) {
                            var ecol = subj[idx_base + iit] % k2;
                            var prow = Psp_sub[Psp_ + Pidxs[perm + pj]] / num3;
                            if (ecol < prow)
                                iit += 1;
                            else if (ecol > prow)
                                pj += 1;
                            else {
                                var pidx = Pidxs[Pidxs_ + Pidxs[perm + pj]];
                                for (int ptr = subi[ptr_base + iit], end = subi[ptr_base + iit + 1]; ptr < end; ++ptr) {
                                    subz[iidxb + nnz1] = subj[idxs_base + ptr];
                                    cofz[valb + nnz1] = 0.0;
                                    subiz[codeb + ncode1] = Utils.Code.CONST;
                                    cofz[cconstb + ncode1] = cof[cof_base + ptr];
                                    ++ncode1;
                                    if (code_atom > 0) {
                                        for (var k3 = subi[codeptr_base + ptr]; k3 < subi[codeptr_base + ptr + 1]; ++k3) {
                                            subiz[codeb + ncode1] = subi[code_base + k3];
                                            cofz[cconstb + ncode1] = cof[cconst_base + k3];
                                            ++ncode1;
                                        }
                                        subiz[codeb + ncode1] = Utils.Code.ADD;
                                        ++ncode1;
                                    }
                                    subiz[codeb + ncode1] = Utils.Code.VAR;
                                    cofz[cconstb + ncode1] = pidx;
                                    ++ncode1;
                                    subiz[codeb + ncode1] = Utils.Code.MUL;
                                    ++ncode1;
                                    subiz[codeptrb + nnz1 + 1] = ncode1;
                                    ++nnz1;
                                }

                                iit += 1; pj += 1; innz += 1;
                            }
                        }

                        if (innz > 0) {
                            subiz[iptrb + nelem1 + 1] = nnz1;
                            // The element index is the row-major position (i1, jcol) in the
                            // k1×num3 result.
                            subz[idxb + nelem1] = i1 * num3 + jcol;
                            ++nelem1;
                        }
                    }
                }
            }

            // This pops the temporary index block taken for a dense result before the count checks
            // run.
            if (!hasspb) rs.Popi64(nelem);

            if (nelem1 != nelem) throw new UnexpectedError("broken elmi");
            if (nnz1 != nnz) throw new UnexpectedError("broken nzi");
            if (ncode1 != ncode) throw new UnexpectedError("broken codei");

            // This releases the scratch lists for the parameter, perm and bit held on xs.
            xs.Clear();
        }

        public override String ToString() {
           return new Utils.StringBuffer().A("ExprMulParamRight(").A(E.ToString()).A(",").A(P.ToString()).A(")").ToString();
        }
    }
}
}
