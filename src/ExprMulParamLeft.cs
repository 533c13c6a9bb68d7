/*
 * Builds the matrix product of a 2-D parameter P of size k1×k2 and a 2-D expression E of size
 * k2×k4, giving a k1×k4 expression. Each term of the result is a copy of an E term scaled, through
 * code, by one entry of P. Eval evaluates E onto ws and takes one of three paths: both operands
 * dense, E dense with P sparse, or E sparse. Each path sizes the result, calls Alloc_expr on rs,
 * fills the result in the same visiting order, and checks the counts. Terms get a zero plain
 * coefficient and the code sequence CONST, copied code, ADD, VAR, MUL, where VAR holds a parameter
 * index.
 */
using System;

namespace evnerel
{
namespace fusion
{
    public class ExprMulParamLeft : BaseExpression {
        private Expression E;
        private Parameter P;

        /// <summary>
        /// The shape is the parameter's rows by the expression's columns; for example, 3×4 times
        /// 4×5 gives 3×5. Both operands must be 2-D, and the inner dimensions must agree.
        /// </summary>
        public ExprMulParamLeft(Parameter p, Expression e)
            : base(new int[] { p.GetDim(0), e.GetDim(1) }) {
            this.P = p;
            this.E = e;
            if (p.GetND() != 2 || e.GetND() != 2)
                throw new DimensionError("Invalid operand dimensions for multiplication");
            if (p.GetDim(1) != e.GetDim(0))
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
            var code_atom = ws.Ncodeatom;
            var ptr_base = ws.Ptr_base;
            var code_base = ws.Code_base;
            var cconst_base = ws.Cconst_base;
            var codeptr_base = ws.Codeptr_base;
            var dim_base = ws.Shape_base;
            var idx_base = ws.Sp_base;
            var idxs_base = ws.Nidxs_base;
            var cof_base = ws.Cof_base;

            // This repeats the inner-dimension check against the shape that E actually produced on
            // ws.
            if (dim_n != 2 || subi[dim_base] != P.GetDim(1))
                throw new DimensionError("Mismatching operand dimensions");

            // k1 and k2 are the rows and columns of P, and k4 is the number of columns of the
            // evaluated E.
            var k1 = P.GetDim(0); var k2 = P.GetDim(1);
            var k4 = subi[dim_base + 1];

            var Psp = P.GetNumNonzero();
            // Pidxs_ is the offset in xs.I32 of P's parameter indices. The dense path indexes this
            // list row-major as ii*k2+jj.
            var Pidxs_ = xs.Alloci32(P.GetNumNonzero()); P.GetAllIndexes(xs.I32, Pidxs_);
            var Pidxs = xs.I32;
            // When both operands are dense, every (row, column) position is an element, so there
            // are k1*k4 elements. Each E term is reused once per row of P, so newdimnz =
            // cof_nz*k1. As a worked example, k1=2, cof_nz=3 and code_atom=5 give 2*5+4*6 = 34
            // code words, or 3*6 = 18 without code.
            if (hassp == false && P.IsSparse() == false) {
                              
                var newdim_n = 2;
                var newdimelem = k4 * P.GetDim(0);
                var newdimnz = cof_nz * P.GetDim(0);
                var newdimcode = code_atom > 0
                    ? (P.GetDim(0) * code_atom + 4 * newdimnz)
                    : (3 * newdimnz);
                bool spout = false;

                rs.Alloc_expr(newdim_n, newdimelem, newdimnz, spout, newdimcode);

                var subz = rs.I64;
                var cofz = rs.F64;
                var subiz = rs.I32;
                var iptrb = rs.Ptr_base;
                var iidxb = rs.Nidxs_base;
                var valb = rs.Cof_base;
                var codeb = rs.Code_base;
                var codeptrb = rs.Codeptr_base;
                var cconstb = rs.Cconst_base;
                var dimb = rs.Shape_base;

                subiz[dimb] = P.GetDim(0); subiz[dimb + 1] = k4;

                subiz[iptrb] = 0;
                if (newdimcode > 0)
                    subiz[codeptrb] = 0;

                var nelem = 0;
                var nnz2 = 0;
                var nc1 = 0;
                for (int ii = 0; ii < P.GetDim(0); ++ii) {
                    for (int kk = 0; kk < E.GetDim(1); ++kk) {
                        for (int jj = 0; jj < P.GetDim(1); ++jj) {
                            // Because E is dense, E[jj,kk] sits at linear position jj*k4+kk. Over
                            // all jj, this gathers the terms that form output element (ii,kk),
                            // which is the sum of P[ii,jj]*E[jj,kk].
                            for (int ptr = subi[ptr_base + jj * k4 + kk], end = subi[ptr_base + jj * k4 + kk + 1]; ptr < end; ++ptr) {
                                subz[iidxb + nnz2] = subj[idxs_base + ptr];
                                cofz[valb + nnz2] = 0.0;
                                subiz[codeb + nc1] = Utils.Code.CONST;
                                cofz[cconstb + nc1] = cof[cof_base + ptr];
                                ++nc1;
                                if (code_atom > 0) {
                                    for (var k = subi[codeptr_base + ptr]; k < subi[codeptr_base + ptr + 1]; ++k) {
                                        subiz[codeb + nc1] = subi[code_base + k];
                                        cofz[cconstb + nc1] = cof[cconst_base + k];
                                        ++nc1;
                                    }
                                    subiz[codeb + nc1] = Utils.Code.ADD;
                                    ++nc1;
                                }
                                subiz[codeb + nc1] = Utils.Code.VAR;
                                // The VAR constant holds the parameter index of P[ii,jj], taken
                                // from the row-major index list.
                                cofz[cconstb + nc1] = Pidxs[Pidxs_ + ii * k2 + jj];
                                ++nc1;
                                subiz[codeb + nc1] = Utils.Code.MUL;
                                ++nc1;
                                subiz[codeptrb + nnz2 + 1] = nc1;
                                ++nnz2;
                            }
                        }
                        subiz[iptrb + nelem + 1] = nnz2;
                        ++nelem;
                    }
                }
                
                // These checks compare the filled counts with the sizes allocated on rs. The loop
                // that follows also requires the element pointers to be non-decreasing.
                if (nc1 != newdimcode)
                    throw new UnexpectedError("Internal! Incorrect a-code length");
                if (nnz2 != newdimnz)
                    throw new UnexpectedError("Internal! Incorrect nnz length");
                if (nelem != newdimelem)
                    throw new UnexpectedError("Internal! Incorrect nelem length");

                for (var nel = 0; nel < newdimelem; ++nel)
                    if (subiz[iptrb + nel] > subiz[iptrb + nel + 1]) throw new UnexpectedError("Internal! Incorrect ptr indexes");

            } else if (hassp == false) {

                // In the E dense, P sparse path, P's nonzero linear indices go to xs.I64. The
                // grouping below assumes they are row-major ascending.
                var Psp_ = xs.Alloci64(Psp);
                var Psp_sub = xs.I64;
                P.GetSp(Psp_sub, Psp_);

                var nelem = 0; var iinnz=0; var icode1 =0;
                var ii = 0;
                while (ii < Psp) {
                    // i1 is the P row of nonzero ii, and the run t..Ind covers all nonzeros in
                    // that row. For example, with k2=4, linear indices 1 and 2 both lie in row 0,
                    // so t=0 and Ind=2.
                    var i1 = (int)(Psp_sub[Psp_+ii] / k2);
                    var t = ii;
                    ++ii; while (ii < Psp && Psp_sub[Psp_+ii] < (i1 + 1) * k2) ++ii;
                    var Ind = ii;

                    // Every P row that has a nonzero produces k4 output elements, one per column
                    // j1, and each is counted even if it ends up with no terms.
                    for (var j1=0;j1<k4;++j1) 
                    {
                        for (int jj=t;jj<Ind;++jj)
                        {
                            // The column of the P entry is the row of E, so pp is the linear
                            // position of E[column, j1] in the dense E.
                            var pp = Psp_sub[Psp_+jj]%k2*k4+j1;
                            var jtt = subi[ptr_base+pp+1]-subi[ptr_base+pp];
                            iinnz += jtt;
                            icode1 += (code_atom > 0) ? subi[codeptr_base+subi[ptr_base+pp+1]]-
                                                        subi[codeptr_base+subi[ptr_base+pp]]+4*jtt
                                            : 3*jtt;
                        }
                        ++nelem;
                    }
                }

                // The result is sparse when only some rows of P have nonzeros, that is, when fewer
                // than k1*k4 elements were counted.
                bool spout = nelem < k1*k4;

                int ist=2;

                rs.Alloc_expr(ist,nelem,iinnz,spout,icode1);
                var idxk = rs.I64; var cofk = rs.F64; var subik = rs.I32;
                var iptrb = rs.Ptr_base;
                var iidxb = rs.Nidxs_base;
                // A dense result has no sparsity slot, so a temporary I64 block receives the
                // element indices and is popped after the fill.
                var idxb  = spout ? rs.Sp_base : rs.Alloci64(nelem);
                var valb = rs.Cof_base;
                var hasspb = rs.Hassp;
                var codeb = rs.Code_base;
                var codeptrb = rs.Codeptr_base;
                var dimb = rs.Shape_base;

                subik[dimb] = k1; subik[dimb+1] = k4;

                var nnz = 0;
                var ncode1 = 0;
                var nelem1 = 0;

                if (icode1>0) subik[codeptrb+0] =0; 
                subik[iptrb] = 0;


                var cconstb = rs.Cconst_base;
                // All plain coefficients are zeroed in advance, because each term's scaling is
                // carried by its code.
                for (var itt=0;itt<iinnz;++itt) cofk[valb + itt] = 0.0;


                var ij = 0;
                while (ij < Psp) {
                    var i1 = (int)(Psp_sub[Psp_+ij]/k2);
                    var t = ij;
                    ++ij; while (ij < Psp && Psp_sub[Psp_+ij]<(i1+1)*k2) ++ij;
                    var Ind=ij;

                    for (var j1=0; j1< k4;++j1) 
                    {
                        for (var jj=t;jj<Ind;++jj) 
                        {
                            var jtt = Psp_sub[Psp_+jj]%k2*k4+j1;
                            for (int ptr = subi[ptr_base+jtt], end = subi[ptr_base+jtt+1]; ptr != end; ++ptr) {
                                idxk[iidxb + nnz]=subj[idxs_base + ptr];
                                subik[codeb + ncode1] = Utils.Code.CONST;
                                cofk[cconstb + ncode1] = cof[cof_base+ptr];
                                ++ncode1;
                                if (code_atom > 0) {
                                    for (var k3 = subi[codeptr_base+ptr];k3<subi[codeptr_base+ptr+1];++k3) {
                                        subik[codeb + ncode1] = subi[code_base+k3];
                                        cofk[cconstb + ncode1] = cof[cconst_base + k3];
                                        ++ncode1;
                                    }
                                    subik[codeb + ncode1] = Utils.Code.ADD; ++ncode1;
                                }
                                subik[codeb + ncode1] = Utils.Code.VAR;
                                // jj is the position of the nonzero in P's lists, so this reads
                                // that nonzero's parameter index.
                                cofk[cconstb + ncode1] = Pidxs[Pidxs_+jj];
                                ++ncode1;
                                subik[codeb + ncode1] = Utils.Code.MUL; ++ncode1;
                                subik[codeptrb + nnz+1]=ncode1;
                                ++nnz;
                            }
                        }
                        subik[iptrb+nelem1+1] = nnz;
                        // The element index is the row-major position (i1, j1) in the k1×k4
                        // result, computed in long to avoid int overflow.
                        idxk[idxb + nelem1] = (long)i1*k4 + j1;
                        ++nelem1;
                    }
                }

                if (ncode1 != icode1)
                    throw new UnexpectedError("Internal! Incorrect code list");
                if (nnz != iinnz)
                    throw new UnexpectedError("Internal! Incorrect nnz length");
                if (nelem != nelem1) 
                    throw new UnexpectedError("Internal! Incorrect nelem length");
                // The last element pointer has to equal the total term count.
                if (subik[iptrb+nelem] != iinnz) 
                    throw new UnexpectedError("Internal! Incorrect ptr");

                if (!hasspb) rs.Popi64(nelem);
                xs.Clear();

            } else {

                // The E sparse path counting-sorts E's elements by column. bit holds per-column
                // offsets, and Pszsub receives the positions of the elements. The sort is stable,
                // so a row-major E keeps rows ascending within each column, which the merge below
                // requires. For example, with k4=3 and elements at 0,4,2 the counts become
                // [0,1,1,1], the prefix sums [0,1,2,3], and the order is 0,4,2.
                var Pszsub = xs.Alloci32(enelem);
                var Psp_ = xs.Alloci64(Psp);
                var bit = xs.Alloci32(k4+1); 
                var iwork = xs.I32;
                var Psp_sub = xs.I64;

                P.GetSp(Psp_sub,Psp_);

                // order the nonzeros of the expression by column
                for (var itt=0;itt<k4+1;++itt) iwork[bit + itt]=0;
                for (var itt=0;itt<enelem ;++itt) ++iwork[bit + (int)(subj[idx_base+itt] %k4)+1];
                for (var itt=0;itt<k4;++itt) iwork[bit + itt+1]+=iwork[bit+itt];
                for (var itt=0;itt<enelem ;++itt) {
                  iwork[Pszsub + iwork[bit + (int)(subj[idx_base+itt]%k4)]] = itt;
                  ++iwork[bit + (int)(subj[idx_base+itt]%k4)];
                }

                var nelem=0; var ist=2;
                var nnz=0; var ncode=0;
                var phi=0;

                // For each P row (run ii..phi) and each E column (run itt0..itt), this merges P's
                // column indices with E's row indices. The element (i2, jj0) exists only if at
                // least one pair matches.
                while (phi<Psp) {
                    var ii = phi;
                    var i2 = Psp_sub[Psp_ + phi] / k2;
                    for (; phi < Psp && Psp_sub[Psp_ + phi] < (i2 + 1) * k2; ++phi) ;
                    
                    var itt=0;
                    while (itt < enelem) 
                    { //keep the column fixed
                        var itt0 = itt;
                        var jj0 = subj[idx_base+iwork[Pszsub+itt]] %k4;
                        for (itt=itt+1;itt<enelem && subj[idx_base+iwork[Pszsub+itt]] %k4==jj0;++itt) ;

                        var iit=ii;
                        var kk=itt0;
                        var iti=0;
                        while (iit<phi && kk<itt) 
                        {
                            var jj=iwork[Pszsub+kk];
                            var t1 = Psp_sub[Psp_+iit]%k2;
                            var t2 = subj[idx_base+jj]/k4;
                            if (t1 < t2)
                                iit += 1;
                            else if (t1 > t2)
                                kk += 1;
                            else {
                                var tmp = subi[ptr_base+jj+1]-subi[ptr_base+jj];
                                nnz += tmp;
                                ncode += (code_atom > 0) ? (subi[codeptr_base+subi[ptr_base+jj+1]]
                                                           -subi[codeptr_base+subi[ptr_base+jj]]+tmp*4)
                                           : (tmp*3);
                                kk += 1; iit += 1; iti += 1;
                            }
                        }
                        if (iti>0) ++nelem;
                    }
                }

                var spout= nelem < k1*k4;
                rs.Alloc_expr(ist,nelem,nnz,spout,ncode);

                var idxk=rs.I64;
                var cofk=rs.F64;
                var subik = rs.I32;
                var iptrb = rs.Ptr_base;
                var iidxb = rs.Nidxs_base;
                var idxb  = spout ? rs.Sp_base : rs.Alloci64(nelem);
                var valb = rs.Cof_base;
                var dimb = rs.Shape_base;
                var codeptrb = rs.Codeptr_base;
                var codeb = rs.Code_base;
                var cconstb = rs.Cconst_base;

                // The pointer array is prefilled with -9999 before the fill overwrites it, so any
                // unwritten entry would show as negative.
                for (var itt=0;itt<nelem+1;++itt) subik[iptrb + itt] = -9999;

                subik[iptrb + 0] = 0;

                if (ncode > 0) subik[codeptrb + 0] = 0;

                subik[dimb]=k1;
                subik[dimb+1]=k4;

                var innz = 0; 
                var ncode2 = 0; 
                var iielems = 0;

                for (var itt=0;itt<nnz;++itt) cofk[valb + itt] = 0.0;

                // This fill repeats the counting loop exactly, so the element, term and code
                // totals agree with the allocation.
                var jphi = 0;
                while (jphi < Psp) {
                    var ii = jphi;
                    var i2 = Psp_sub[Psp_+jphi]/k2;
                    for (; jphi < Psp && Psp_sub[Psp_+jphi] < (i2 + 1) * k2; ++jphi) ;

                    var itt = 0;
                    while (itt < enelem) 
                    { //keep the column fixed
                        var itt0 = itt;
                        var jj0 = subj[idx_base+iwork[Pszsub+itt]]%k4;
                        for (itt=itt+1;itt<enelem && subj[idx_base+iwork[Pszsub+itt]]%k4==jj0;++itt) ;
                            
                        var iit=ii;
                        var kk=itt0;
                        var iti = 0;
                        while (iit<jphi && kk<itt)
                        {
                            var jj=iwork[Pszsub+kk];
                            var t1=Psp_sub[Psp_+iit]%k2;// column index in the parameter (k1xk2)
                            var t2=subj[idx_base+jj]/k4; // row index in the expression (k2xk4)
                            if (t1<t2) 
                                iit += 1;
                            else if (t1>t2)
                                kk += 1;
                            else {
                                for (int ptr = subi[ ptr_base + jj ] , ptrend = subi[ ptr_base + jj + 1] ; ptr < ptrend; ++ptr) {
                                    idxk[iidxb + innz] = subj[idxs_base + ptr];
                                    subik[codeb + ncode2] = Utils.Code.CONST; 
                                    cofk[cconstb + ncode2] = cof[cof_base+ptr]; 
                                    ++ncode2; 

                                    if(code_atom>0) {
                                        for (var k3=subi[codeptr_base+ptr]; k3 < subi[codeptr_base+ptr+1]; ++k3) {
                                            subik[codeb + ncode2]=subi[code_base+k3];
                                            cofk[cconstb + ncode2]=cof[cconst_base + k3];
                                            ++ncode2;
                                        }
                                        subik[codeb + ncode2]=Utils.Code.ADD; ++ncode2;
                                    }
                            
                                    subik[codeb + ncode2]=Utils.Code.VAR; 
                                    // iwork is the same xs.I32 array as Pidxs, so this reads the
                                    // parameter index of P's nonzero iit.
                                    cofk[cconstb + ncode2]=iwork[Pidxs_+iit];
                                    ++ncode2;

                                    subik[codeb + ncode2]=Utils.Code.MUL;
                                    ++ncode2;
                                    subik[codeptrb + innz + 1]= ncode2;

                                    ++innz;
                                }

                                iti += 1; iit += 1; kk += 1;
                            }
                        }
                        if(iti>0) {
                            // Columns come in ascending bucket order within each P row, so element
                            // indices i2*k4+jj0 are written in ascending order.
                            idxk[idxb + iielems] = i2*k4+jj0;
                            subik[iptrb+iielems+1]=innz;
                            ++iielems;
                        }
                    }
                }

                if (ncode2 != ncode) throw new UnexpectedError("Internal! Incorrect a-code length");
                if (innz != nnz)     throw new UnexpectedError("Internal! Incorrect nnz length");
                if (iielems != nelem)     throw new UnexpectedError("Internal! Incorrect nelem length");
                if (subik[iptrb + iielems]   != nnz)     throw new UnexpectedError("Internal! Incorrect ptr");
                // This pops the temporary index block used for a dense result.
                if (!spout) rs.Popi64(nelem);
            }
            xs.Clear();
        }

        public override String ToString() {
            return new Utils.StringBuffer().A("ExprMulParamLeft(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
        }
    }
}
}
