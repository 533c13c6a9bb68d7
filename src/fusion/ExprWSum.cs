/*
 * Forms the weighted sum of several expressions of one common shape, scaling every coefficient of
 * operand j by W[j]. Eval evaluates all operands onto ws, pops them back into per-operand tables
 * indexed in Es order, and writes one result onto rs, using xs for a code-offset scratch array
 * that it clears at the end. If any operand is dense, the result is dense and is filled by
 * counting, prefix sums and a scatter; if all operands are sparse, their index lists are merged.
 * Nonzeros landing in one result element are concatenated rather than merged by variable index,
 * and when any operand carries code atoms, every result nonzero gets code too.
 */
namespace evnerel.fusion
{
    /// <summary>
    /// Class defining (weighted) n-ary sum of expressions.
    /// </summary>
    public class ExprWSum : BaseExpression
    {
        /// <summary>
        /// Weights, one per operand, in the same order as Es.
        /// </summary>
        double[] W;
        Expression[] Es;

        /// <summary>
        /// Construct a new object representing n-ary sum of given expressions.
        /// Each of the expressions must have the given shape.
        /// </summary>
        /// <param name="es">Sequence of <c>Expression</c> objects. All must have the same shape</param>
        /// <param name="w">Doubles representing weights of the expression. </param>
        public ExprWSum(Expression[] es, double[] w)
            : base(es[0].GetShape())
        {
            // The base call reads es[0] first, so an empty es throws IndexOutOfRangeException
            // there, before this length check runs.
            if (w.Length != es.Length)
            {
                throw new LengthError("Mismatching weights and expressions array lengths");
            }

            W = evnerel.fusion.Utils.Tools.Arraycopy(w);

            int[] shape = es[0].GetShape();
            int n = shape.Length;

            for (int i = 1, numes = es.Length; i < numes; ++i)
            {
                int[] shape2 = es[i].GetShape();
                if (n != shape2.Length)
                    throw new DimensionError("Mismatching expression shapes");

                for (int d = 0, ndim = n; d < ndim; ++d)
                    if (shape[d] != shape2[d])
                        throw new DimensionError("Mismatching expression shapes");
            }

            // Es is filled element by element into a fresh array, so later changes to the caller's
            // array do not alter the operands held here.
            Es = new Expression[es.Length];
            for (int i = 0; i < es.Length; ++i)
                Es[i] = es[i];
        }


        /// <summary>
        /// Internal method.
        /// </summary>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            int numarg = Es.Length;

            // Each operand's result is pushed on ws, with rs as its work space; operand i ends up
            // i-th from the bottom of these numarg entries.
            for (int i = 0; i < numarg; ++i)
                Es[i].Eval(ws, rs, xs);

            int[] _nd = new int[numarg];
            int[] _nelem = new int[numarg];
            int[] _nnz = new int[numarg];
            int[] _ncodeatom = new int[numarg];
            int[] _ptrb = new int[numarg];
            int[] _ptre = new int[numarg];
            int[] _idxsb = new int[numarg];
            int[] _codeb = new int[numarg];
            int[] _cofb = new int[numarg];
            int[] _shapeb = new int[numarg];
            int[] _codeptrb = new int[numarg];
            int[] _cconstb = new int[numarg];
            bool[] _hassp = new bool[numarg];

            // Popping returns the operands last-first, so writing to slot numarg-1-i puts their
            // data back in Es order, which the W[j] lookups below depend on. _ptre takes each Sp
            // base, which holds the per-element sparsity indexes.
            for (int i = 0; i < numarg; ++i)
            {
                ws.Pop_expr();

                _nd[numarg - 1 - i] = ws.Nd;
                _nelem[numarg - 1 - i] = ws.Nelem;
                _nnz[numarg - 1 - i] = ws.Nnz;
                _ncodeatom[numarg - 1 - i] = ws.Ncodeatom;
                _ptrb[numarg - 1 - i] = ws.Ptr_base;
                _ptre[numarg - 1 - i] = ws.Sp_base;
                _idxsb[numarg - 1 - i] = ws.Nidxs_base;
                _cofb[numarg - 1 - i] = ws.Cof_base;
                _shapeb[numarg - 1 - i] = ws.Shape_base;
                _codeb[numarg - 1 - i] = ws.Code_base;
                _codeptrb[numarg - 1 - i] = ws.Codeptr_base;
                _cconstb[numarg - 1 - i] = ws.Cconst_base;
                _hassp[numarg - 1 - i] = ws.Hassp;
            }

            int[] I32 = ws.I32;
            long[] I64 = ws.I64;
            double[] F64 = ws.F64;


            // Check dimensions
            bool _good = true;
            // Shapes are rechecked on the evaluated results, comparing each operand's rank and
            // dimensions against operand 0.
            for (int j = 1; j < numarg; ++j)
            {
                _good = _good && (_nd[0] == _nd[j]);
                for (int d = 0, nd = _nd[0]; d < nd; ++d)
                    _good = _good && (I32[_shapeb[0] + d] == I32[_shapeb[j] + d]);
            }
            if (!_good)
                throw new DimensionError("Mismatching operand shapes");

            // Copy of the common shape, used only to size a dense result.
            int[] _shape = new int[_nd[0]];
            for (int d = 0; d < _nd[0]; ++d)
                _shape[d] = I32[_shapeb[0] + d];

            // A single dense operand makes the whole result dense, since its elements cover every
            // position.
            bool _grouped = false;
            for (int j = 0; j < numarg; ++j)
                if (!_hassp[j])
                    _grouped = true;

            // _dupl marks that code atoms must be produced for every result nonzero, including
            // those that come from operands without code.
            bool _dupl = false;
            for (int j = 0; j < numarg; ++j)
                if (_ncodeatom[j] > 0)
                    _dupl = true;

            /* Compute resulting shape */
            int __ncodeatom = 0;
            // __nnz is the plain total of operand nonzeros, since nothing is merged. For code
            // size, an operand with code contributes its atoms plus two per nonzero (CONST weight
            // and MUL), and one without code contributes one CONST 0 per nonzero. Example: nnz 3
            // with no code and nnz 2 with 5 atoms give 3 + 5 + 4 = 12.
            int __nelem = 0;
            int __nnz = 0;

            if (_grouped)
            {
                // A dense result has one element per position of the shape, as counted by
                // Set.Size.
                __nelem = (int)Set.Size(_shape);

                for (int j = 0; j < numarg; j += 1)
                {
                    __nnz += _nnz[j];
                    if (_dupl)
                        __ncodeatom += _ncodeatom[j] <= 0 ? _nnz[j] : _ncodeatom[j] + 2 * _nnz[j];
                }
            }
            else
            {
                // Counts the union of the sparse index lists with a k-way merge. Each round takes
                // the smallest head index, advances every operand whose head equals it, and counts
                // one element; this yields the union only when each list ascends. Example: lists
                // [1,4] and [4,7] give 3.
                bool _done = false;
                int[] _ptr = new int[numarg];
                for (int j = 0; j < numarg; j += 1)
                {
                    __nnz += _nnz[j];
                    if (_dupl)
                        __ncodeatom += _ncodeatom[j] <= 0 ? _nnz[j] : _ncodeatom[j] + 2 * _nnz[j];
                }
                while (!_done)
                {
                    long _nextidx = -1;

                    for (int j = 0; j < numarg; j += 1)
                        if (_ptr[j] < _nelem[j])
                        {
                            if ((_nextidx < 0) || (I64[_ptre[j] + _ptr[j]] < _nextidx))
                                _nextidx = I64[_ptre[j] + _ptr[j]];
                        }

                    if (_nextidx < 0) _done = true; else
                    {
                        for (int j = 0; j < numarg; j += 1)
                            if ((_ptr[j] < _nelem[j]) && (_nextidx == I64[_ptre[j] + _ptr[j]]))
                                _ptr[j]++;
                        __nelem = __nelem + 1;
                    }
                }
            }

            // The result is flagged sparse only when no operand is dense.
            rs.Alloc_expr(_nd[0], __nelem, __nnz, !_grouped, __ncodeatom);

            int _ptr_base = rs.Ptr_base;
            int _sp_bas = rs.Nidxs_base;
            int _sp_ptr = rs.Sp_base;
            int _shape_base = rs.Shape_base;
            int _cof_base = rs.Cof_base;
            int _code_base = rs.Code_base;
            int _codeptr_base = rs.Codeptr_base;
            int _cconst_base = rs.Cconst_base;
            int[] RI32 = rs.I32;
            long[] RI64 = rs.I64;
            double[] RF64 = rs.F64;

            for (int d = 0, nd = _nd[0]; d < nd; ++d)
                RI32[_shape_base + d] = I32[_shapeb[0] + d];

            // ptr is zeroed so the counting pass can accumulate into it; codeptr starts at 0 as
            // the first nonzero's code start.
            if (__ncodeatom > 0) RI32[_codeptr_base] = 0;
            for (int j = 0; j < __nelem + 1; j += 1)
                RI32[_ptr_base + j] = 0;

            if (_grouped)
            {
                /* Count indexes */
                int _optr_bas = -9999;
                // The array at _optr_bas holds the code-atom offset of each result element, built
                // the same way as ptr. It exists only when _dupl is set, and each use below is
                // guarded by _dupl or by an operand having code, which implies _dupl.
                if (_dupl)
                    _optr_bas = xs.Alloci32(__nelem + 1);
                int[] XI32 = xs.I32;

                if (_dupl)
                    for (int j = 0; j < __nelem + 1; ++j)
                        XI32[_optr_bas + j] = 0;

                // Counting pass: each operand element adds its nonzero count to slot fidx+1 of
                // ptr, where fidx is its sparsity index for a sparse operand and its position for
                // a dense one; its code-atom count goes into the same slot of the offset array.
                for (int j = 0; j < numarg; ++j)
                    if (_hassp[j])
                        for (int p = 0, pmax = _nelem[j]; p < pmax; ++p)
                        {
                            RI32[_ptr_base + (int)I64[_ptre[j] + p] + 1] +=
                                I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p];

                            // With code, an element's atom count is the codeptr span from its
                            // first to its last nonzero plus two per nonzero; without code, when
                            // _dupl is set, it is one per nonzero.
                            if (_ncodeatom[j] > 0)
                                XI32[_optr_bas + (int)I64[_ptre[j] + p] + 1] +=
                                    I32[_codeptrb[j] + I32[_ptrb[j] + p + 1]] -
                                    I32[_codeptrb[j] + I32[_ptrb[j] + p + 0]] +
                                    2 * (I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p]);
                            else
                                if (_dupl)
                                    XI32[_optr_bas + (int)I64[_ptre[j] + p] + 1] +=
                                        I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p];
                        }
                    else
                        for (int p = 0, pmax = _nelem[j]; p < pmax; ++p)
                        {
                            RI32[_ptr_base + p + 1] +=
                                I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p];

                            if (_ncodeatom[j] > 0)
                                XI32[_optr_bas + p + 1] +=
                                    I32[_codeptrb[j] + I32[_ptrb[j] + p + 1]] -
                                    I32[_codeptrb[j] + I32[_ptrb[j] + p + 0]] +
                                    2 * (I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p]);
                            else
                                if (_dupl)
                                    XI32[_optr_bas + p + 1] +=
                                        I32[_ptrb[j] + p + 1] - I32[_ptrb[j] + p];
                        }

                // Prefix sums turn the counts into start offsets, so ptr[k] is where element k's
                // nonzeros begin; the offset array is treated the same way.
                for (int p = 0; p < __nelem; ++p)
                    RI32[_ptr_base + p + 1] += RI32[_ptr_base + p];

                if (_dupl)
                    for (int p = 0; p < __nelem; ++p)
                        XI32[_optr_bas + p + 1] += XI32[_optr_bas + p];

                // Scatter pass: ptr[fidx] and the offset array act as write cursors for element
                // fidx and advance after each operand element, so within each result element the
                // operands are laid out in order j.
                for (int j = 0; j < numarg; ++j)
                    if (_hassp[j])
                    {
                        for (int p = 0, pmax = _nelem[j]; p < pmax; ++p)
                        {
                            // e1..e2 is this element's nonzero range in the operand; ts1 is the
                            // next free result slot for element fidx, and optri the next free code
                            // slot.
                            int e1 = I32[_ptrb[j] + p];
                            int e2 = I32[_ptrb[j] + p + 1];
                            long fidx = I64[_ptre[j] + p];
                            int ts1 = RI32[_ptr_base + (int)fidx];
                            int optri;
                            if (!_dupl)
                                optri = -10000;
                            else
                                optri = XI32[_optr_bas + (int)fidx];
                            for (int k = e1; k < e2; ++k)
                            {
                                RI64[_sp_bas + ts1] = I64[_idxsb[j] + k];
                                // Coefficients are scaled by the operand's weight. Code is scaled
                                // the same way by appending CONST W[j] and MUL after the operand's
                                // own atoms, while a nonzero without code gets a single CONST 0.
                                RF64[_cof_base + ts1] = W[j] * F64[_cofb[j] + k];
                                if (_dupl)
                                {
                                    int c1, c2;
                                    if (_ncodeatom[j] > 0)
                                    {
                                        c1 = I32[_codeptrb[j] + k];
                                        c2 = I32[_codeptrb[j] + k + 1];
                                        for (int l = c1; l < c2; ++l)
                                        {
                                            RI32[_code_base + optri] = I32[_codeb[j] + l];
                                            RF64[_cconst_base + optri] = F64[_cconstb[j] + l];
                                            optri++;
                                        }
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH W[i] */
                                        RF64[_cconst_base + optri] = W[j];
                                        optri++;
                                        RI32[_code_base + optri] = (int)Opcode.MUL;
                                        optri++;

                                    }
                                    else
                                    {
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH 0 */
                                        RF64[_cconst_base + optri] = 0;
                                        optri++;
                                    }
                                    // codeptr at ts1+1 records where this nonzero's code ends,
                                    // which is also where the next one's code begins.
                                    RI32[_codeptr_base + ts1 + 1] = optri;
                                }
                                ts1++;
                            }
                            if (_dupl)
                                XI32[_optr_bas + (int)fidx] = optri;
                            RI32[_ptr_base + (int)fidx] += e2 - e1;
                        }
                    }
                    else
                    {
                        for (int p = 0, pmax = _nelem[j]; p < pmax; ++p)
                        {
                            int e1 = I32[_ptrb[j] + p];
                            int e2 = I32[_ptrb[j] + p + 1];
                            // A dense operand's element p maps directly to result element p.
                            int fidx = p;
                            int ts1 = RI32[_ptr_base + fidx];
                            int optri;
                            if (!_dupl)
                                optri = -10000;
                            else
                                optri = XI32[_optr_bas + fidx];
                            for (int k = e1; k < e2; ++k)
                            {
                                RI64[_sp_bas + ts1] = I64[_idxsb[j] + k];
                                RF64[_cof_base + ts1] = W[j] * F64[_cofb[j] + k];
                                if (_dupl)
                                {
                                    int c1, c2;
                                    if (_ncodeatom[j] > 0)
                                    {
                                        c1 = I32[_codeptrb[j] + k];
                                        c2 = I32[_codeptrb[j] + k + 1];
                                        for (int l = c1; l < c2; ++l)
                                        {
                                            RI32[_code_base + optri] = I32[_codeb[j] + l];
                                            RF64[_cconst_base + optri] = F64[_cconstb[j] + l];
                                            optri++;
                                        }
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH W[i] */
                                        RF64[_cconst_base + optri] = W[j];
                                        optri++;
                                        RI32[_code_base + optri] = (int)Opcode.MUL;
                                        optri++;
                                        RI32[_codeptr_base + ts1 + 1] = optri;
                                    }
                                    else
                                    {
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH 0 */
                                        RF64[_cconst_base + optri] = 0;
                                        optri++;
                                    }
                                    RI32[_codeptr_base + ts1 + 1] = optri;
                                }

                                ts1++;
                            }
                            if (_dupl)
                                XI32[_optr_bas + fidx] = optri;
                            RI32[_ptr_base + fidx] += e2 - e1;
                        }
                    }

                // After the scatter, each ptr[k] has advanced to the start of k+1, so shifting
                // right by one from the top and resetting ptr[0] restores the start offsets.
                // Example: starts [0,3,5] become [3,5,5] after the scatter, and [0,3,5] again
                // after this shift; the scatter never writes ptr[__nelem].
                for (int p = 0; p < __nelem; ++p)
                    RI32[_ptr_base + __nelem - p] = RI32[_ptr_base + __nelem - p - 1];
                RI32[_ptr_base + 0] = 0;
            }
            else
            {
                /* Merge sparse operands */
                bool _done = false;
                // The same merge as the counting pass, now writing. Each round emits one result
                // element with index _nextidx, holding in operand order the nonzeros of every
                // operand whose head matches; _ptr2 counts nonzeros written and _ptr1 code atoms
                // written.
                int[] _ptr = new int[numarg];
                int _cnt = 0, _ptr1 = 0, _ptr2 = 0;

                while (!_done)
                {
                    long _nextidx = -1;

                    for (int j = 0; j < numarg; ++j)
                        if (_ptr[j] < _nelem[j])
                        {
                            if ((_nextidx < 0) || (I64[_ptre[j] + _ptr[j]] < _nextidx))
                                _nextidx = I64[_ptre[j] + _ptr[j]];
                        }

                    if (_nextidx < 0)
                        _done = true;
                    else
                    {
                        for (int j = 0; j < numarg; ++j)
                            if ((_ptr[j] < _nelem[j]) && (_nextidx == I64[_ptre[j] + _ptr[j]]))
                            {
                                int e1 = I32[_ptrb[j] + _ptr[j]];
                                int e2 = I32[_ptrb[j] + _ptr[j] + 1];
                                for (int l = e1; l < e2; ++l)
                                {
                                    RI64[_sp_bas + _ptr2] = I64[_idxsb[j] + l];
                                    RF64[_cof_base + _ptr2] = W[j] * F64[_cofb[j] + l];

                                    if (_dupl)
                                    {
                                        if (_ncodeatom[j] > 0)
                                        {
                                            int c1 = I32[_codeptrb[j] + l];
                                            int c2 = I32[_codeptrb[j] + l + 1];
                                            for (int k = c1; k < c2; ++k)
                                            {
                                                RI32[_code_base + _ptr1] = I32[_codeb[j] + k];
                                                RF64[_cconst_base + _ptr1] = F64[_cconstb[j] + k];
                                                _ptr1++;
                                            }
                                            RI32[_code_base + _ptr1] = (int)Opcode.CONST; /* PUSH W[i] */
                                            RF64[_cconst_base + _ptr1] = W[j];
                                            _ptr1++;
                                            RI32[_code_base + _ptr1] = (int)Opcode.MUL;
                                            _ptr1++;
                                        }
                                        else
                                        {
                                            RI32[_code_base + _ptr1] = (int)Opcode.CONST; /* PUSH 0 */
                                            RF64[_cconst_base + _ptr1] = 0;
                                            _ptr1++;
                                        }

                                        RI32[_codeptr_base + _ptr2 + 1] = _ptr1;
                                    }

                                    _ptr2++;
                                }
                                _ptr[j]++;
                            }
                        // Records the end offset of this element and its sparsity index; ptr[0]
                        // was zeroed above.
                        RI32[_ptr_base + _cnt + 1] = _ptr2;
                        RI64[_sp_ptr + _cnt] = _nextidx;
                    }

                    // _cnt also increments on the final round, which finds no index, but nothing
                    // is written in that round.
                    _cnt++;
                }
            }

            // Releases the offset scratch taken from xs in the dense-result path.
            xs.Clear();
        }



        public override string ToString()
        {
            // Renders as ExprWSum([e0,e1,...]) from the operands' own strings; the weights are not
            // shown.
            evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer().A("ExprWSum([");
            sb.A(Es[0].ToString());
            for (int i = 1, n = Es.Length; i < n; ++i)
                sb.A(",").A(Es[i].ToString());
            return sb.A("])").ToString();
        }
    }
}
