/*
 * Defines three shape-changing expressions (a dimension permutation, a 2-D transpose and a repeat
 * along one dimension) and the Expression interface they evaluate through. Each Eval first
 * evaluates its operand with the stacks swapped, so the operand's result lands on ws while rs
 * serves as its scratch, then pops that result and reads its sections by base offsets. An
 * evaluated expression is laid out like compressed rows: Ptr gives each element's term range,
 * Nidxs and Cof hold each term's variable index and coefficient, and Codeptr, Code and Cconst hold
 * optional per-term code atoms. Shape holds the dimensions and, when Hassp is set, Sp holds each
 * stored element's row-major linear index. Each operator allocates a result on rs and copies terms
 * across in output order, rewriting the shape and, for sparse input, the linear indexes.
 */
using evnerel.fusion.Utils;


namespace evnerel.fusion
{
    /// <summary>
    /// Expressions with variable indexes permuted.
    /// </summary>
    public class ExprPermuteDims : BaseExpression
    {
        /// <summary>
        /// Dperm[i] is the operand dimension that becomes output dimension i; e.g. {2,0,1} turns
        /// shape (2,3,4) into (4,2,3).
        /// </summary>
        int[] Dperm;
        Expression Expr;

        /// <summary>
        /// Checks perm against the operand: its length must equal the operand's rank and every
        /// dimension index must appear exactly once, otherwise LengthError is thrown.
        /// </summary>
        public ExprPermuteDims(int[] perm, Expression expr)
            : this(perm, expr, 1)
        {
            int[] expr_shape = expr.GetShape();

            if (perm.Length != expr_shape.Length)
                throw new LengthError("Invalid dimension permutation");

            int[] inperm = new int[perm.Length];

            /* check perm is a proper permutation */
            for (int i = 0; i < perm.Length; ++i)
            {
                if (perm[i] < 0 || perm[i] > expr_shape.Length)
                    throw new LengthError("Invalid dimension permutation");

                // A repeated index drives its count to 2 and leaves another count at 0, and the
                // loop below rejects both.
                inperm[perm[i]]++;
            }
            for (int i = 0; i < inperm.Length; ++i)
                if (inperm[i] < 1 || inperm[i] > 1)
                    throw new LengthError("Invalid dimension permutation");

        }

        /// <summary>
        /// Does no checking; the int argument only selects this overload, and the shape comes from
        /// Computeshape applied to perm and the operand's shape.
        /// </summary>
        protected internal ExprPermuteDims(int[] perm, evnerel.fusion.Expression expr, int validated)
                : base(Computeshape(perm, expr.GetShape()))
        {
            Expr = expr;
            this.Dperm = Tools.Arraycopy(perm);
        }
        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <param name="rs">Response workstack.</param>
        /// <param name="ws">Argument workstack.</param>
        /// <param name="xs">Intermediate storage.</param>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // The operand is evaluated with rs and ws swapped so its result lands on ws. It is
            // then popped before ws.Nd, Nelem and the section bases are read, since those describe
            // the popped operand.
            this.Expr.Eval(ws, rs, xs);
            ws.Pop_expr();
            int nd = ws.Nd, n = ws.Nelem, nelm = ws.Nnz, ncodeatom = ws.Ncodeatom;
            bool hassp = ws.Hassp;

            // Base offsets of the operand's sections within ws.I32, ws.I64 and ws.F64.
            int dimsbase = ws.Shape_base,
                ptrbase = ws.Ptr_base, sparsitybase = ws.Sp_base, subbase = ws.Nidxs_base,
                cofbase = ws.Cof_base, codebase = ws.Code_base,
                codeptrbase = ws.Codeptr_base, cconstbase = ws.Cconst_base;

            int[] iref = ws.I32;
            long[] lref = ws.I64;
            double[] dref = ws.F64;

            /* prod of dims before dim */
            long[] dimsmul = new long[nd];
            // Row-major strides of the operand: dimsmul[k] is the product of the sizes after k,
            // e.g. shape (2,3,4) gives {12,4,1}.
            dimsmul[nd - 1] = 1;
            for (int i = 1; i < nd; ++i)
                dimsmul[nd - i - 1] = dimsmul[nd - i] * iref[dimsbase + nd - i];

            /* prod of permuted dims before dim */
            int[] dimsmulperm = new int[nd];
            // Row-major strides of the output, whose dimension k has the operand's size at
            // Dperm[k]; Dperm {2,0,1} on (2,3,4) gives output (4,2,3) and strides {6,3,1}.
            dimsmulperm[nd - 1] = 1;
            for (int i = 1; i < nd; ++i)
                dimsmulperm[nd - i - 1] = dimsmulperm[nd - i] * iref[dimsbase + Dperm[nd - i]];

            /* alloc expression */
            rs.Alloc_expr(nd, n, nelm, hassp, ncodeatom);
            // Alloc_expr received the operand's own element, term and code-atom counts, since
            // permuting only reorders; these are the new expression's section bases.
            int iptrbase = rs.Ptr_base, idimsbase = rs.Shape_base, isubbase = rs.Nidxs_base, isparsitybase = rs.Sp_base, icofbase = rs.Cof_base, icodebase = rs.Code_base, icodeptrbase = rs.Codeptr_base, icconstbase = rs.Cconst_base;
            int[] iiref = rs.I32;
            long[] ilref = rs.I64;
            double[] idref = rs.F64;

            /* new dims */
            for (int i = 0; i < nd; ++i)
                iiref[idimsbase + i] = iref[dimsbase + Dperm[i]];

            /* compute output */
            if (hassp)
            {
                // Decodes each stored element's operand coordinates from its linear index with
                // dimsmul and re-encodes them with the output strides. E.g. index 5 in (2,3,4) is
                // (0,1,1); output coordinates (1,0,1) give 1*6+0*3+1 = 7.
                long[] idx = new long[n];
                for (int i = 0; i < n; ++i)
                {
                    long val = lref[sparsitybase + i];
                    long outidx = 0;
                    /* convert to permuted index */
                    for (int j = 0; j < nd; ++j)
                        outidx += (val / dimsmul[Dperm[j]]) % iref[dimsbase + Dperm[j]] * dimsmulperm[j];
                    idx[i] = outidx;
                }

                // perm starts as the identity and is passed to CommonTools.ArgQsort with idx as
                // keys; elements are then emitted in the resulting perm order, each carrying its
                // own terms.
                long[] perm = new long[n];
                for (int i = 0; i < n; ++i)
                    perm[i] = i;
                CommonTools.ArgQsort(perm, idx, null, 0L, n);

                // Ptr and Codeptr are cumulative: entry 0 is zero and entry k+1 is the running
                // total after element or term k.
                iiref[iptrbase] = 0;
                if (ncodeatom > 0) iiref[icodeptrbase] = 0;

                // z counts output code atoms, j1 output terms and j2 output elements.
                int z = 0, j1 = 0, j2 = 0;

                for (int i = 0; i < n; ++i)
                {
                    long v = perm[i];
                    // Copies operand element v's terms, with their code atoms, to the next free
                    // output positions.
                    for (int p = iref[ptrbase + v], p2end = iref[ptrbase + v + 1]; p < p2end; ++p)
                    {
                        ilref[isubbase + j1] = lref[subbase + p];
                        idref[icofbase + j1] = dref[cofbase + p];

                        if (ncodeatom > 0)
                        {
                            for (int q = iref[codeptrbase + p], q2end = iref[codeptrbase + p + 1]; q < q2end; ++q)
                            {
                                iiref[icodebase + z] = iref[codebase + q];
                                idref[icconstbase + z] = dref[cconstbase + q];
                                ++z;
                            }
                            // End offset of output term j1's code atoms.
                            iiref[icodeptrbase + j1 + 1] = z;
                        }

                        j1++;
                    }
                    // Stores the permuted linear index of the element just copied, v, rather than
                    // of position i.
                    ilref[isparsitybase + j2] = idx[v];
                    j2++;
                    iiref[iptrbase + i + 1] = j1;
                }


            }
            else
            {
                // In the dense case every position exists, so output indexes are walked in order
                // and the matching operand element is fetched.
                iiref[iptrbase] = 0;
                if (ncodeatom > 0) iiref[icodeptrbase] = 0;

                int z = 0, j1 = 0;

                for (int i = 0; i < n; ++i)
                {
                    // Decodes output index i with the output strides and re-encodes it with the
                    // operand strides. E.g. output 7 in (4,2,3) is (1,0,1), which is operand
                    // coordinates (0,1,1), giving 0*12+1*4+1 = 5.
                    long outidx = 0;
                    /* input index of output element i */
                    for (int j = 0; j < nd; ++j)
                        outidx += (i / dimsmulperm[j]) % iref[dimsbase + Dperm[j]] * dimsmul[Dperm[j]];

                    for (int p = iref[ptrbase + outidx], p2end = iref[ptrbase + outidx + 1]; p < p2end; ++p)
                    {
                        ilref[isubbase + j1] = lref[subbase + p];
                        idref[icofbase + j1] = dref[cofbase + p];

                        if (ncodeatom > 0)
                        {
                            for (int q = iref[codeptrbase + p], q2end = iref[codeptrbase + p + 1]; q < q2end; ++q)
                            {
                                iiref[icodebase + z] = iref[codebase + q];
                                idref[icconstbase + z] = dref[cconstbase + q];
                                ++z;
                            }
                            iiref[icodeptrbase + j1 + 1] = z;
                        }
                        j1++;
                    }
                    iiref[iptrbase + i + 1] = j1;
                }
            }
        }

        /// <summary>
        /// Output dimension i takes the size of operand dimension perm[i].
        /// </summary>
        private static int[] Computeshape(int[] perm, int[] shape)
        {
            int j = 0;
            int[] res = new int[perm.Length];
            for (int i = 0; i < perm.Length; ++i)
                res[j++] = shape[perm[i]];

            return res;
        }
    }

    /// <summary>
    /// Expression representing a transpose.
    /// </summary>
    public class ExprTranspose : BaseExpression
    {
        /// <summary>
        /// The operand, required to be two-dimensional both at construction and at evaluation.
        /// </summary>
        Expression Expr;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="expr">The expression to be transposed.</param>
        public ExprTranspose(Expression expr) : base(TransposeShape(expr.GetShape()))
        {
            this.Expr = expr;
        }
        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <param name="rs">Response workstack.</param>
        /// <param name="ws">Argument workstack.</param>
        /// <param name="xs">Intermediate storage.</param>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // The operand is evaluated onto ws and popped as in the other operators. The rank is
            // checked again against the evaluated result.
            Expr.Eval(ws, rs, xs);
            ws.Pop_expr();
            if (ws.Nd != 2) throw new DimensionError("Invalid operand dimensions");

            int shapebase = ws.Shape_base;
            int n = ws.Nelem, nelm = ws.Nnz;
            bool hassp = ws.Hassp;
            int akz = ws.Ncodeatom;
            int ptrbase = ws.Ptr_base, sparsitybase = ws.Sp_base, subsbase = ws.Nidxs_base, cofbase = ws.Cof_base, codebase = ws.Code_base, codeptrbase = ws.Codeptr_base, cconstbase = ws.Cconst_base;

            /* reversed shape */
            int m = ws.I32[shapebase], o = ws.I32[shapebase + 1];
            // The operand has m rows and o columns, and the output shape written below is (o,m).
            int[] iref = ws.I32;
            long[] lref = ws.I64;
            double[] dref = ws.F64;

            // Counts match the operand's; only the element order and linear indexes change.
            rs.Alloc_expr(2, n, nelm, hassp, akz);
            int iptrbase = rs.Ptr_base, inidxbase = rs.Nidxs_base, isparsitybase = rs.Sp_base, icofbase = rs.Cof_base, idimsbase = rs.Shape_base, icodebase = rs.Code_base, icodeptrbase = rs.Codeptr_base, icconstbase = rs.Cconst_base;
            int[] iiref = rs.I32;
            long[] ilref = rs.I64;
            double[] idref = rs.F64;

            iiref[idimsbase] = o;
            iiref[idimsbase + 1] = m;

            iiref[iptrbase] = 0;
            if (akz > 0)
                iiref[icodeptrbase] = 0;

            if (hassp)
            {
                // The sparse case is a counting sort by column: tmp receives element positions
                // ordered by column, and xp holds o+1 counters.
                int tmp = xs.Alloci32(n);
                int xp = xs.Alloci32(o + 1);
                int[] xref = xs.I32;
                for (int i = 0; i < o + 1; ++i)
                    xref[xp + i] = 0;
                // Counts elements per column (linear index mod o) into slot column+1.
                for (int i = 0; i < n; ++i)
                    xref[xp + lref[sparsitybase + i] % o + 1]++;
                // Prefix sums turn counts into each column's start offset in tmp; with o=3, counts
                // {0,2,1,3} become {0,2,3,6}.
                for (int i = 0; i < o; ++i)
                    xref[xp + i + 1] += xref[xp + i];
                // Places each element at its column's next slot, advancing that slot; the sort is
                // stable, so elements of one column keep their operand order.
                for (int i = 0; i < n; ++i)
                {
                    long nidx = lref[sparsitybase + i] % o;
                    xref[tmp + xref[xp + nidx]] = i;
                    xref[xp + nidx]++;
                }


                int j1tgt = 0, j2tgt = 0;

                // Emits elements column by column, copying their terms and code atoms.
                for (int i = 0; i < n; ++i)
                {
                    int ncol = xref[tmp + i];

                    for (int j1 = iref[ptrbase + ncol], k1z = iref[ptrbase + ncol + 1]; j1 < k1z; ++j1)
                    {
                        ilref[inidxbase + j1tgt] = lref[subsbase + j1];
                        idref[icofbase + j1tgt] = dref[cofbase + j1];

                        if (akz > 0)
                        {
                            for (int j2 = iref[codeptrbase + j1], j2end = iref[codeptrbase + j1 + 1]; j2 < j2end; ++j2)
                            {
                                iiref[icodebase + j2tgt] = iref[codebase + j2];
                                idref[icconstbase + j2tgt] = dref[cconstbase + j2];
                                j2tgt++;
                            }
                            iiref[icodeptrbase + j1tgt + 1] = j2tgt;
                        }

                        j1tgt++;
                    }

                    iiref[iptrbase + i + 1] = j1tgt;

                    // The operand's row and column are index / o and index % o, and the transposed
                    // index is column*m + row; with m=2 and o=3, index 4 is (1,1) and becomes 3.
                    long vlow = lref[sparsitybase + ncol] / (o);
                    long vup = lref[sparsitybase + ncol] % (o);
                    ilref[isparsitybase + i] = vup * (m) + vlow;
                }
            }
            else
            {
                // In the dense case, output element iz is operand element (i, j), read at i*o + j.
                // j is the outer loop, so the output runs down each operand column in turn.
                int iz = 0, j1tgt = 0, j2tgt = 0;

                for (int j = 0; j < o; ++j)
                {
                    for (int i = 0; i < m; ++i)
                    {
                        int jidx = i * o + j;

                        int j1 = iref[ptrbase + jidx], jup = iref[ptrbase + jidx + 1];

                        for (; j1 < jup; ++j1)
                        {
                            ilref[inidxbase + j1tgt] = lref[subsbase + j1];
                            idref[icofbase + j1tgt] = dref[cofbase + j1];

                            if (akz > 0)
                            {
                                for (int j2 = iref[codeptrbase + j1], j2end = iref[codeptrbase + j1 + 1]; j2 < j2end; ++j2)
                                {
                                    iiref[icodebase + j2tgt] = iref[codebase + j2];
                                    idref[icconstbase + j2tgt] = dref[cconstbase + j2];
                                    j2tgt++;
                                }
                                iiref[icodeptrbase + j1tgt + 1] = j2tgt;
                            }

                            j1tgt++;
                        }

                        iiref[iptrbase + iz + 1] = j1tgt;
                        iz++;
                    }
                }
            }

            // Clears xs, which held tmp and xp in the sparse branch.
            xs.Clear();
        }

        /// <summary>
        /// Print object to string for debugging.
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            return new StringBuffer().A("ExprTranspose(").A(Expr.ToString()).A(")").ToString();
        }

        /// <summary>
        /// Rejects shapes that are not 2-D when the expression is built, and swaps the two sizes.
        /// </summary>
        private static int[] TransposeShape(int[] shape)
        {
            if (shape.Length != 2) throw new DimensionError("Invalid operand dimensions");
            return new int[] { shape[1], shape[0] };
        }
    }


    /// <summary>
    /// Expression for repeatig an operand many times along a given dimension.
    /// </summary>
    public class ExprRepeat : BaseExpression
    {
        /// <summary>
        /// Number of copies.
        /// </summary>
        int N;
        /// <summary>
        /// Dimension along which the copies are stacked; a value equal to the operand's rank adds a
        /// new last dimension.
        /// </summary>
        int Dim;

        readonly Expression Expr;

        /// <summary>
        /// When dim is below the rank, multiplies that size by n in the array from GetShape, e.g.
        /// (2,3) with dim 1 and n 4 gives (2,12). When dim equals the rank, appends a dimension of
        /// size n, giving (2,3,4).
        /// </summary>
        static int[] Getshape(Expression e, int dim, int n)
        {
            int[] t = e.GetShape();
            int nd = t.Length;

            if (dim < nd)
            {
                t[dim] *= n;
                return t;
            }
            else
            {
                int[] res = dim == nd ? new int[nd + 1] : t;
                for (int i = 0; i < nd; ++i)
                    res[i] = t[i];
                res[dim] = n;

                return res;
            }
        }

        public ExprRepeat(Expression expr, int dim, int n) : base(Getshape(expr, dim, n))
        {
            this.Expr = expr;
            this.Dim = dim;
            this.N = n;

        }

        /// <summary>
        /// Evaluates the expression.
        /// </summary>
        /// <param name="rs">Response workstack.</param>
        /// <param name="ws">Argument workstack.</param>
        /// <param name="xs">Intermediate storage.</param>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            this.Expr.Eval(ws, rs, xs);
            ws.Pop_expr();
            int nd = ws.Nd;
            int dimsbase = ws.Shape_base, n = ws.Nelem, nelm = ws.Nnz, ncodeatom = ws.Ncodeatom;
            bool hassp = ws.Hassp;
            int ptrbase = ws.Ptr_base, sparsitybase = ws.Sp_base, subbase = ws.Nidxs_base, cofbase = ws.Cof_base, codebase = ws.Code_base, codeptrbase = ws.Codeptr_base, cconstbase = ws.Cconst_base;

            int[] iref = ws.I32;
            long[] lref = ws.I64;
            double[] dref = ws.F64;

            // Rank grows by one only for a new dimension; the element, term and code-atom counts
            // all scale by N.
            int newnd = Dim < nd ? nd : nd + 1;
            int n2 = n * N;
            int nelm2 = nelm * N;
            int ncodeatom2 = ncodeatom * N;

            rs.Alloc_expr(newnd, n2, nelm2, hassp, ncodeatom2);
            int[] iiref = rs.I32;
            long[] ilref = rs.I64;
            double[] idref = rs.F64;
            int idimsbase = rs.Shape_base, iptrbase = rs.Ptr_base, isubbase = rs.Nidxs_base, isparsitybase = rs.Sp_base, icofbase = rs.Cof_base, icodebase = rs.Code_base, icodeptrbase = rs.Codeptr_base, icconstbase = rs.Cconst_base;


            /* compute output shape */
            /* a1 * a2 * ... * ad */
            int a1 = 1;
            // Views the operand as a1 outer blocks of d*ann elements each. d is the repeated
            // dimension's size (1 for a new one) and ann the product of the later sizes; the
            // output repeats each block N times in a row.
            for (int i = 0; i < Dim; ++i)
                a1 *= iref[dimsbase + i];

            /* d*/
            int d = Dim < nd ? iref[dimsbase + Dim] : 1;
            int newdim_n = N * d;

            /* a_{d+1} * .. * an */
            int ann = 1;
            for (int i = Dim + 1; i < nd; ++i)
                ann *= iref[dimsbase + i];

            for (int i = 0; i < nd; ++i)
                iiref[idimsbase + i] = iref[dimsbase + i];
            // When Dim equals nd this writes the extra dimension just past the copied ones.
            iiref[idimsbase + Dim] = newdim_n;

            /* compute output */
            iiref[iptrbase] = 0;
            if (0 < ncodeatom2) iiref[icodeptrbase] = 0;



            if (hassp)
            {
                // In the sparse case, iz walks operand elements, iy output elements, j1 terms and
                // j2 code atoms.
                int iz = 0, iy = 0, j1 = 0, j2 = 0;
                while (iz < n)
                {
                    long h = lref[sparsitybase + iz];
                    // Start of the next outer block, e.g. d*ann = 6 and h = 8 give 12. The loop
                    // below takes every following element below it into the current group, which
                    // requires ascending indexes.
                    long next_k = (h) - (h) % (d * ann) + d * ann;
                    int istart = iz;
                    iz++;
                    while (iz < n && (lref[sparsitybase + iz] < next_k)) ++iz;
                    int iu = iz;
                    // Each group is emitted N times, once per copy r.
                    for (int r = 0; r < N; ++r)
                        for (int i = istart, uend = iu; i < uend; ++i)
                        {
                            // Splits the linear index into outer block, position along Dim and
                            // trailing offset.
                            long revidx1 = (lref[sparsitybase + i] / (d * ann));
                            long revidx2 = (lref[sparsitybase + i] / ann) % d;
                            long revidx3 = (lref[sparsitybase + i] % ann);

                            for (int p = iref[ptrbase + i], pend = iref[ptrbase + i + 1]; p < pend; ++p)
                            {
                                ilref[isubbase + j1] = lref[subbase + p];
                                idref[icofbase + j1] = dref[cofbase + p];

                                if (ncodeatom2 > 0)
                                {
                                    for (int q = iref[codeptrbase + p], qend = iref[codeptrbase + p + 1]; q < qend; ++q)
                                    {
                                        iiref[icodebase + j2] = iref[codebase + q];
                                        idref[icconstbase + j2] = dref[cconstbase + q];
                                        ++j2;
                                    }
                                    iiref[icodeptrbase + j1 + 1] = j2;
                                }

                                j1++;
                            }
                            iiref[iptrbase + iy + 1] = j1;

                            // Re-encodes with Dim enlarged to N*d and the position shifted by r*d.
                            // With shape (2,3), Dim 1 and N 2, index 4 (row 1, column 1) at r=1
                            // becomes (1*6+1*3+1)*1+0 = 10, which is row 1, column 4 of (2,6).
                            ilref[isparsitybase + iy] = ((revidx1 * newdim_n + r * d + revidx2) * ann + revidx3);
                            iy++;
                        }
                }
            }
            else
            {
                // In the dense case, for each outer block i and copy r, the d*ann operand elements
                // starting at i*d*ann are copied; iend counts output elements.
                int j1 = 0, j2 = 0, iend = 0;

                for (int i = 0; i < a1; ++i)
                    for (int r = 0; r < N; ++r)
                    {
                        int iz = i * d * ann;
                        for (int k = 0; k < d * ann; ++k)
                        {
                            for (int p = iref[ptrbase + iz], pend = iref[ptrbase + iz + 1]; p < pend; ++p)
                            {
                                ilref[isubbase + j1] = lref[subbase + p];
                                idref[icofbase + j1] = dref[cofbase + p];

                                if (ncodeatom2 > 0)
                                {
                                    for (int q = iref[codeptrbase + p], qend = iref[codeptrbase + p + 1]; q < qend; ++q)
                                    {
                                        iiref[icodebase + j2] = iref[codebase + q];
                                        idref[icconstbase + j2] = dref[cconstbase + q];
                                        ++j2;
                                    }
                                    iiref[icodeptrbase + j1 + 1] = j2;
                                }

                                j1++;
                            }
                            iiref[iptrbase + iend + 1] = j1;

                            ++iz;
                            ++iend;
                        }
                    }
            }
        }

        /// <summary>
        /// Print object to string for debugging.
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            return new StringBuffer().A("ExprRepeat(dim=").A(this.Dim).A(",").A(Expr.ToString()).A(")").ToString();
        }
    }
}
namespace evnerel.fusion {
  /// <summary>
  /// An expression that evaluates onto the work stacks. Implemented by BaseExpression (every
  /// Expr* class and every variable) and by ParameterImpl.
  /// </summary>
  public interface Expression {
    /// <summary>
    /// As implemented above, the result is allocated on rs, while ws and xs act as working and
    /// scratch stacks; operands are evaluated with rs and ws swapped.
    /// </summary>
    void Eval(WorkStack rs, WorkStack ws, WorkStack xs);
    /// <summary>
    /// Dimension sizes, which the operators above use to compute their own shapes at construction.
    /// </summary>
    int[] GetShape();
    int GetDim(int d);
    int GetND();
    long GetSize();
    Expression Slice(int[] firsta, int[] lasta);
    Expression Slice(int first, int last);
  }
}
