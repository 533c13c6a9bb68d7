/*
 * Sums an expression over one dimension, producing an expression whose shape drops that dimension.
 * The constructor fixes the result shape through ComputeShape. Eval evaluates the operand onto ws,
 * pops it, and writes the reduced expression onto rs, using xs as scratch that it clears at the
 * end. Each result element gathers, by concatenation, the nonzeros and any code atoms of every
 * operand element that differs from it only in the summed index. Sparse operands are first
 * reordered by a radix sort so that such elements become adjacent, while dense operands are walked
 * with plain index arithmetic.
 */
using System;
using evnerel.fusion.Utils;

namespace evnerel.fusion
{
    public class ExprSumReduce : BaseExpression
    {
        /// <summary>
        /// Index of the dimension being summed; construction only admits values from 0 to the
        /// operand rank minus one.
        /// </summary>
        int Dim;
        /// <summary>
        /// Operand whose elements are reduced; it is evaluated afresh on each Eval call.
        /// </summary>
        Expression Expr;

        /// <summary>
        /// Example: dim 1 on an operand of shape [2,3,4] gives a result of shape [2,4].
        /// ComputeShape runs in the base call before this body, so an out-of-range dim throws
        /// DimensionError before any field is set.
        /// </summary>
        public ExprSumReduce(int dim, evnerel.fusion.Expression expr)
            : base(ComputeShape(dim, expr.GetShape()))
        {
            this.Expr = expr;
            Dim = dim;

            int[] expr_shape = expr.GetShape();

            // ComputeShape, which runs first in the base call, has already checked both bounds
            // of dim.
            if (expr_shape.Length <= dim)
                throw new DimensionError("Invalid summing dimension");
        }


        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // The operand is evaluated with the stack roles swapped, so its result lands on ws and
            // rs serves as its work space; rs is then free for the reduced result pushed below.
            this.Expr.Eval(ws, rs, xs);

            // Pop_expr exposes the operand layout read below. Per element, Ptr gives the range of
            // its nonzeros in the Nidxs, Cof and Codeptr arrays, and when Hassp is set, Sp holds
            // its row-major linear index.
            ws.Pop_expr();

            int nd = ws.Nd;
            int shape_bas = ws.Shape_base;

            int nelem = ws.Nelem;
            int nnz = ws.Nnz;
            int ncodeatom = ws.Ncodeatom;

            bool hassp = ws.Hassp;

            int ptr_base = ws.Ptr_base;
            int sp_bas = ws.Sp_base;
            int nidxs_base = ws.Nidxs_base;
            int cof_base = ws.Cof_base;
            int code_base = ws.Code_base;
            int codeptr_base = ws.Codeptr_base;
            int cconst_base = ws.Cconst_base;

            int[] I32 = ws.I32;
            long[] I64 = ws.I64;
            double[] F64 = ws.F64;

            // Convert sparsity indexes to part, offset represenattion
            int ptrb = 99999, M = 99999, cur = 99999;

            if (hassp)
            {
                // The counting buffer ptrb must hold the largest single dimension plus one,
                // because each radix pass counts keys of one dimension; M and cur are the two
                // permutation queues, with one entry per operand element.
                int gnelem = 0;
                for (int d = 0; d < nd; ++d)
                    if (gnelem < I32[shape_bas + d])
                        gnelem = I32[shape_bas + d];

                ptrb = xs.Alloci32(gnelem + 1);
                M = xs.Alloci32(nelem);
                cur = xs.Alloci32(nelem);
            }

            int[] XI32 = xs.I32;

            // Initialize queues. 
            if (hassp)
            {
                // An holds the current permutation of element positions and Bn receives the next
                // one; starting from the identity keeps ties in stored order.
                int An = M, 
                    Bn = cur;

                for (int i = 0; i < nelem; ++i)
                    XI32[An + i] = i;

                // When Dim is the last dimension no reordering is done, and the grouping below
                // then relies on entries that share the leading indexes being adjacent in stored
                // order.
                if (Dim < nd - 1)
                {
                    long[] multipliers = new long[nd];

                    // Row-major strides: for shape [2,3,4] multipliers is [12,4,1], so linear
                    // index 17 has index (17/4)%3 = 1 in dimension 1.
                    multipliers[nd - 1] = 1;
                    for (int j = 1, n = nd; j < n; ++j)
                        multipliers[nd - j - 1] = multipliers[nd - j] * I32[shape_bas + nd - j];

                    // proj lists every dimension except Dim, from last to first; for nd 3 and Dim
                    // 1 it is [2,0]. Sorting stably by the last dimension first and the first
                    // dimension last leaves the elements ordered by their remaining indexes.
                    int[] proj = new int[nd - 1];
                    for (int i = 0; i < Dim; ++i)
                        proj[nd - i - 2] = i;
                    for (int i = Dim + 1; i < nd; ++i)
                        proj[nd - i - 1] = i;

                    for (int j = 0, n = nd - 1; j < n; ++j)
                    {
                        // Count indexes
                        int which = proj[j];
                        int di = I32[shape_bas + which];

                        // Counting sort on one key: tally the key counts shifted by one slot,
                        // prefix-sum them into start offsets, then scatter elements in An order
                        // into Bn, bumping each offset so that equal keys keep their previous
                        // relative order.
                        for (int i = 0; i < di + 1; ++i)
                            XI32[ptrb + i] = 0;
                        for (int i = 0; i < nelem; ++i)
                            XI32[ptrb + 1 + (int)((I64[sp_bas + i] / multipliers[which]) % di)]++;
                        for (int i = 0; i < di; ++i)
                            XI32[ptrb + i + 1] += XI32[ptrb + i];
                        for (int i = 0; i < nelem; ++i)
                        {

                            int ii = XI32[An + i];
                            long idx = (I64[sp_bas + ii] / multipliers[which]) % di;
                            XI32[Bn + XI32[ptrb + idx]] = ii;
                            XI32[ptrb + idx]++;
                        }
                        // Swap M,cur
                        int tmp = Bn; Bn = An; An = tmp;
                    }
                }

                // Count result indexes
                int J1 = 1;
                // J1 is the combined count of leading index values before Dim, J2 the size of Dim,
                // and J3 the combined trailing count; for shape [2,3,4] and Dim 1 these are 2, 3
                // and 4, with J = 12.
                for (int d = 0; d < Dim; ++d)
                    J1 *= I32[shape_bas + d];
                int J2 = I32[shape_bas + Dim];
                int J3 = 1;
                for (int d = Dim + 1; d < nd; ++d)
                    J3 *= I32[shape_bas + d];
                int J = J3 * J2;


                // One pass over the sorted order counts distinct (leading, trailing) pairs, and
                // each pair becomes one result element. Example: linear index 17 in shape [2,3,4]
                // with Dim 1 gives j1 = (17/12)%2 = 1 and j2 = 17%4 = 1.
                int rnelem = 0;
                long last_j1 = -1, last_j2 = -1;
                for (int i = 0; i < nelem; ++i)
                {
                    int ii = XI32[An + i];
                    long j1 = (I64[sp_bas + ii] / J) % J1;
                    long j2 = (I64[sp_bas + ii] % J3);
                    if ((last_j1 != j1) || (last_j2 != j2))
                    {
                        last_j1 = j1; last_j2 = j2;
                        ++rnelem;
                    }
                }

                int rshape_len = nd - 1;
                // The result is stored sparse only when some combination of the remaining indexes
                // has no entry; if all J1*J3 combinations occur, it is stored dense.
                bool group = (rnelem < J1 * J3);

                int rnnz = nnz;
                int rncodeatom = ncodeatom;
                rs.Alloc_expr(rshape_len, rnelem, rnnz, group, rncodeatom);

                int rptrb = rs.Ptr_base;
                int rsp_bas = rs.Nidxs_base;
                // A dense result has no Sp block, so the result indexes computed below go into a
                // temporary I64 block of rnelem entries, which Popi64 releases at the end.
                int rsp_ptr = group ? rs.Sp_base : rs.Alloci64(rnelem);
                int rcof_base = rs.Cof_base;
                int rshape_bas = rs.Shape_base;
                int rcode_base = rs.Code_base;
                int rcodeptr_base = rs.Codeptr_base;
                int rcconst_base = rs.Cconst_base;

                int[] RI32 = rs.I32;
                long[] RI64 = rs.I64;
                double[] RF64 = rs.F64;

                // The result shape is the operand shape with dimension Dim removed, matching
                // ComputeShape.
                for (int d = 0; d < Dim; ++d)
                    RI32[rshape_bas + d] = I32[shape_bas + d];
                for (int d = Dim + 1; d < nd; ++d)
                    RI32[rshape_bas + d - 1] = I32[shape_bas + d];

                // Both pointer arrays start at zero; each later entry stores the running end
                // offset written after an element or a nonzero.
                RI32[rptrb + 0] = 0;
                if (rncodeatom > 0) RI32[rcodeptr_base] = 0;


                // perform the computation
                int nzout = 0,
                    ptr1 = 0, ptr2 = 0;

                int pos = 0;
                // Each iteration takes one run of consecutive sorted entries with equal leading
                // and trailing parts, and emits one result element.
                while (pos < nelem)
                {
                    int first = pos;

                    long Jidx1 = (I64[sp_bas + XI32[An + first]] / J) % J1;
                    long Jidx2 = (I64[sp_bas + XI32[An + first]] % J3);

                    ++pos;

                    for (; (pos < nelem) && (Jidx1 == ((I64[sp_bas + XI32[An + pos]] / J) % J1) && (Jidx2 == (I64[sp_bas + XI32[An + pos]] % J3))); ++pos) ;

                    // The nonzeros of all members are copied one after another without merging
                    // equal variable indexes. Each keeps its own code atoms, and codeptr records
                    // where each nonzero's code ends.
                    for (int p = first; p < pos; ++p)
                    {
                        int ii = XI32[An + p];
                        for (int t = I32[ptr_base + ii], tmax = I32[ptr_base + ii + 1]; t < tmax; ++t)
                        {

                            RI64[rsp_bas + ptr2] = I64[nidxs_base + t];
                            RF64[rcof_base + ptr2] = F64[cof_base + t];
                            if (rncodeatom > 0)
                            {
                                for (int j = I32[codeptr_base + t], jmax = I32[codeptr_base + t + 1]; j < jmax; ++j)
                                {
                                    RI32[rcode_base + ptr1] = I32[code_base + j];
                                    RF64[rcconst_base + ptr1] = F64[cconst_base + j];
                                    ptr1++;
                                }
                                RI32[rcodeptr_base + ptr2 + 1] = ptr1;
                            }
                            ++ptr2;
                        }
                    }

                    // The result linear index drops the summed index as j1*J3 + j2, so the example
                    // entry with j1 1 and j2 1 maps to 5 in shape [2,4].
                    RI64[rsp_ptr + nzout] = Jidx1 * J3 + Jidx2;
                    RI32[rptrb + nzout + 1] = ptr2;
                    ++nzout;
                }

                if (!group)
                    rs.Popi64(rnelem);
            }
            else
            {
                // Dense operand: all J1*J3 result elements are formed. The operand element for
                // leading part j1, trailing part j2 and summed index j3 sits at j1*J + j3*J4 + j2.
                int J1 = 1;
                for (int d = 0; d < Dim; ++d)
                    J1 *= I32[shape_bas + d];
                int J2 = I32[shape_bas + Dim];
                int J3 = 1;
                for (int d = Dim + 1; d < nd; ++d)
                    J3 *= I32[shape_bas + d];

                int J = J3 * J2;
                int J4 = J3;
                int J5 = J1 * J3;

                int rnnz = nnz;
                int rncodeatom = ncodeatom;
                rs.Alloc_expr(nd - 1, J5, rnnz, false, rncodeatom);

                int rptrb = rs.Ptr_base;
                int rsp_bas = rs.Nidxs_base;
                int rcof_base = rs.Cof_base;
                int rshape_bas = rs.Shape_base;
                int rcode_base = rs.Code_base;
                int rcodeptr_base = rs.Codeptr_base;
                int rcconst_base = rs.Cconst_base;

                int[] RI32 = rs.I32;
                long[] RI64 = rs.I64;
                double[] RF64 = rs.F64;

                for (int d = 0; d < Dim; ++d)
                    RI32[rshape_bas + d] = I32[shape_bas + d];
                for (int d = Dim + 1; d < nd; ++d)
                    RI32[rshape_bas + d - 1] = I32[shape_bas + d];

                int nzout = 0, idxout = 0;

                RI32[rptrb + idxout] = 0;
                if (rncodeatom > 0) RI32[rcodeptr_base + idxout] = 0;

                int ptr1 = 0;
                for (int j1 = 0; j1 < J1; ++j1)
                    for (int j2 = 0; j2 < J4; ++j2)
                    {
                        // Example: for shape [2,3,4] with Dim 1, result element j1 1, j2 1 gathers
                        // operand elements 13, 17 and 21. A result element whose operand elements
                        // have no nonzeros still gets its ptr entry.
                        for (int j3 = 0; j3 < J2; ++j3)
                        {
                            int index = j1 * J + j3 * J4 + j2;
                            for (int t = I32[ptr_base + index], tmax = I32[ptr_base + index + 1]; t < tmax; ++t)
                            {
                                RI64[rsp_bas + nzout] = I64[nidxs_base + t];
                                RF64[rcof_base + nzout] = F64[cof_base + t];
                                if (rncodeatom > 0)
                                {
                                    for (int i = I32[codeptr_base + t], imax = I32[codeptr_base + t + 1]; i < imax; ++i)
                                    {
                                        RI32[rcode_base + ptr1] = I32[code_base + i];
                                        RF64[rcconst_base + ptr1] = F64[cconst_base + i];
                                        ++ptr1;
                                    }
                                    RI32[rcodeptr_base + nzout + 1] = ptr1;
                                }
                                ++nzout;
                            }
                        }
                        RI32[rptrb + idxout + 1] = nzout;
                        ++idxout;
                    }
            }

            // Releases the scratch blocks that the sparse path took from xs.
            xs.Clear();
        }

        /// <summary>
        /// Rejects a negative or out-of-range dim with DimensionError and returns the shape with
        /// that entry removed; a rank-1 shape yields an empty array.
        /// </summary>
        static int[] ComputeShape(int dim, int[] shape)
        {
            if (dim < 0 || shape.Length <= dim)
                throw new DimensionError("Invalid summing dimension");
            int[] ret = new int[shape.Length - 1];
            for (int i = 0; i < dim; ++i) ret[i] = shape[i];
            for (int i = dim + 1; i < shape.Length; ++i) ret[i - 1] = shape[i];
            return ret;
        }

        public override string ToString()
        {
            // Renders as ExprSumReduce(dim,operand).
            return new StringBuffer().A("ExprSumReduce(").A(Dim).A(",").A(this.Expr.ToString()).A(")").ToString();
        }
    }
}
