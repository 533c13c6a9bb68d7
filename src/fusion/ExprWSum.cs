namespace evnerel.fusion
{
    /// <summary>
    /// Class defining (weighted) n-ary sum of expressions.
    /// </summary>
    public class ExprWSum : BaseExpression
    {
        /// <summary>
        /// Weights are matched to Es by position; W[i] scales every coefficient and every code term
        /// of Es[i].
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
            // Checked before any shape work, so a weight array of the wrong length fails even when
            // every shape agrees.
            if (w.Length != es.Length)
            {
                throw new LengthError("Mismatching weights and expressions array lengths");
            }

            // The weights are copied, so later changes to the caller's array do not alter this
            // sum.
            W = evnerel.fusion.Utils.Tools.Arraycopy(w);

            int[] shape = es[0].GetShape();
            int n = shape.Length;

            // Shapes are compared against es[0] at construction time; an empty es fails earlier,
            // at es[0] in the base call.
            for (int i = 1, numes = es.Length; i < numes; ++i)
            {
                int[] shape2 = es[i].GetShape();
                if (n != shape2.Length)
                    throw new DimensionError("Mismatching expression shapes");

                for (int d = 0, ndim = n; d < ndim; ++d)
                    if (shape[d] != shape2[d])
                        throw new DimensionError("Mismatching expression shapes");
            }

            // Copies the whole range [0, es.Length) into a new array, so the node does not share
            // the caller's array.
            Es = new Expression[es.Length];
            for (int i = 0; i < es.Length; ++i)
                Es[i] = es[i];
        }


        /// <summary>
        /// Internal method.
        /// </summary>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // Operands are evaluated in order, so each one's result lands on ws with the last
            // operand on top.
            int numarg = Es.Length;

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

            // Popping returns the operands in reverse order; the index numarg-1-i puts operand i
            // back in slot i.
            for (int i_4 = 0; i_4 < numarg; ++i_4)
            {
                ws.Pop_expr();

                _nd[numarg - 1 - i_4] = ws.Nd;
                _nelem[numarg - 1 - i_4] = ws.Nelem;
                _nnz[numarg - 1 - i_4] = ws.Nnz;
                _ncodeatom[numarg - 1 - i_4] = ws.Ncodeatom;
                _ptrb[numarg - 1 - i_4] = ws.Ptr_base;
                _ptre[numarg - 1 - i_4] = ws.Sp_base;
                _idxsb[numarg - 1 - i_4] = ws.Nidxs_base;
                _cofb[numarg - 1 - i_4] = ws.Cof_base;
                _shapeb[numarg - 1 - i_4] = ws.Shape_base;
                _codeb[numarg - 1 - i_4] = ws.Code_base;
                _codeptrb[numarg - 1 - i_4] = ws.Codeptr_base;
                _cconstb[numarg - 1 - i_4] = ws.Cconst_base;
                _hassp[numarg - 1 - i_4] = ws.Hassp;
            }

            int[] I32 = ws.I32;
            long[] I64 = ws.I64;
            double[] F64 = ws.F64;


            // Check dimensions
            bool _good = true;
            // Shapes are checked again on the evaluated results, since an operand's evaluated
            // shape is what the merge relies on.
            for (int j_5 = 1; j_5 < numarg; ++j_5)
            {
                _good = _good && (_nd[0] == _nd[j_5]);
                for (int d_1 = 0, nd_1 = _nd[0]; d_1 < nd_1; ++d_1)
                    _good = _good && (I32[_shapeb[0] + d_1] == I32[_shapeb[j_5] + d_1]);
            }
            if (!_good)
                throw new DimensionError("Mismatching operand shapes");

            int[] _shape = new int[_nd[0]];
            for (int d = 0; d < _nd[0]; ++d)
                _shape[d] = I32[_shapeb[0] + d];

            // If any operand is dense (no sparsity pattern), the result is dense over the whole
            // shape; the result is sparse only when every operand is sparse.
            bool _grouped = false;
            for (int j_6 = 0; j_6 < numarg; ++j_6)
                if (!_hassp[j_6])
                    _grouped = true;

            // Code is produced for every term as soon as any operand carries code. Terms without
            // code then get a single PUSH 0 atom, so every term has code.
            bool _dupl = false;
            for (int j_7 = 0; j_7 < numarg; ++j_7)
                if (_ncodeatom[j_7] > 0)
                    _dupl = true;

            /* Compute resulting shape */
            int __ncodeatom = 0;
            int __nelem = 0;
            int __nnz = 0;

            if (_grouped)
            {
                __nelem = (int)Set.Size(_shape);

                for (int j_8 = 0; j_8 < numarg; j_8 += 1)
                {
                    __nnz += _nnz[j_8];
                    // Code sizes: an operand with code contributes its atoms plus a PUSH and a MUL
                    // per term (2 * nnz extra). An operand without code contributes one PUSH 0 per
                    // term. Example: 10 atoms over 4 terms gives 10 + 8 = 18.
                    if (_dupl)
                        __ncodeatom += _ncodeatom[j_8] <= 0 ? _nnz[j_8] : _ncodeatom[j_8] + 2 * _nnz[j_8];
                }
            }
            else
            {
                bool _done = false;
                int[] _ptr = new int[numarg];
                for (int j_9 = 0; j_9 < numarg; j_9 += 1)
                {
                    __nnz += _nnz[j_9];
                    if (_dupl)
                        __ncodeatom += _ncodeatom[j_9] <= 0 ? _nnz[j_9] : _ncodeatom[j_9] + 2 * _nnz[j_9];
                }
                // The sparse case counts distinct indexes across all operands with a k-way merge.
                // This assumes each operand's sparsity indexes are strictly increasing. Example:
                // {1,4} and {4,7} give 3 elements.
                while (!_done)
                {
                    long _nextidx = -1;

                    for (int j_10 = 0; j_10 < numarg; j_10 += 1)
                        if (_ptr[j_10] < _nelem[j_10])
                        {
                            if ((_nextidx < 0) || (I64[_ptre[j_10] + _ptr[j_10]] < _nextidx))
                                _nextidx = I64[_ptre[j_10] + _ptr[j_10]];
                        }

                    if (_nextidx < 0) _done = true; else
                    {
                        for (int j_11 = 0; j_11 < numarg; j_11 += 1)
                            if ((_ptr[j_11] < _nelem[j_11]) && (_nextidx == I64[_ptre[j_11] + _ptr[j_11]]))
                                _ptr[j_11]++;
                        __nelem = __nelem + 1;
                    }
                }
            }

            // The fourth argument asks for a sparsity vector only when the result is not dense.
            rs.Alloc_expr(_nd[0], __nelem, __nnz, !_grouped, __ncodeatom);

            int _ptrb_1 = rs.Ptr_base;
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

            for (int d_3 = 0, nd_1 = _nd[0]; d_3 < nd_1; ++d_3)
                RI32[_shape_base + d_3] = I32[_shapeb[0] + d_3];

            // Both pointer arrays start at 0. The term pointer array is filled as per-element
            // counts and then turned into offsets by a prefix sum.
            if (__ncodeatom > 0) RI32[_codeptr_base] = 0;
            for (int j_12 = 0; j_12 < __nelem + 1; j_12 += 1)
                RI32[_ptrb_1 + j_12] = 0;

            if (_grouped)
            {
                /* Count indexes */
                int _optr_bas = -9999;
                // The code offsets per element live in scratch storage on xs; the -9999 default is
                // never read when _dupl is false.
                if (_dupl)
                    _optr_bas = xs.Alloci32(__nelem + 1);
                int[] I32_1 = xs.I32;

                if (_dupl)
                    for (int j_13 = 0; j_13 < __nelem + 1; ++j_13)
                        I32_1[_optr_bas + j_13] = 0;

                // First pass: count terms (and code atoms) per result element. Counts go into slot
                // index+1 so that the prefix sum below gives start offsets.
                for (int j_14 = 0; j_14 < numarg; ++j_14)
                    if (_hassp[j_14])
                        for (int p_1 = 0, pmax_1 = _nelem[j_14]; p_1 < pmax_1; ++p_1)
                        {
                            RI32[_ptrb_1 + (int)I64[_ptre[j_14] + p_1] + 1] +=
                                I32[_ptrb[j_14] + p_1 + 1] - I32[_ptrb[j_14] + p_1];

                            if (_ncodeatom[j_14] > 0)
                                I32_1[_optr_bas + (int)I64[_ptre[j_14] + p_1] + 1] +=
                                    I32[_codeptrb[j_14] + I32[_ptrb[j_14] + p_1 + 1]] -
                                    I32[_codeptrb[j_14] + I32[_ptrb[j_14] + p_1 + 0]] +
                                    2 * (I32[_ptrb[j_14] + p_1 + 1] - I32[_ptrb[j_14] + p_1]);
                            else
                                if (_dupl)
                                    I32_1[_optr_bas + (int)I64[_ptre[j_14] + p_1] + 1] +=
                                        I32[_ptrb[j_14] + p_1 + 1] - I32[_ptrb[j_14] + p_1];
                        }
                    else
                        for (int p_2 = 0, pmax_2 = _nelem[j_14]; p_2 < pmax_2; ++p_2)
                        {
                            RI32[_ptrb_1 + p_2 + 1] +=
                                I32[_ptrb[j_14] + p_2 + 1] - I32[_ptrb[j_14] + p_2];

                            if (_ncodeatom[j_14] > 0)
                                I32_1[_optr_bas + p_2 + 1] +=
                                    I32[_codeptrb[j_14] + I32[_ptrb[j_14] + p_2 + 1]] -
                                    I32[_codeptrb[j_14] + I32[_ptrb[j_14] + p_2 + 0]] +
                                    2 * (I32[_ptrb[j_14] + p_2 + 1] - I32[_ptrb[j_14] + p_2]);
                            else
                                if (_dupl)
                                    I32_1[_optr_bas + p_2 + 1] +=
                                        I32[_ptrb[j_14] + p_2 + 1] - I32[_ptrb[j_14] + p_2];
                        }

                // Prefix sums turn the counts into start offsets. Example: counts 0,2,0,3 become
                // 0,2,2,5.
                for (int p_3 = 0, pmax_3 = __nelem; p_3 < pmax_3; ++p_3)
                    RI32[_ptrb_1 + p_3 + 1] += RI32[_ptrb_1 + p_3];

                if (_dupl)
                    for (int p_4 = 0, pmax_4 = __nelem; p_4 < pmax_4; ++p_4)
                        I32_1[_optr_bas + p_4 + 1] += I32_1[_optr_bas + p_4];

                // Second pass: scatter terms. Each element's start offset is advanced as terms are
                // written, so operands write one after another within the same element.
                for (int j_15 = 0; j_15 < numarg; ++j_15)
                    if (_hassp[j_15])
                    {
                        for (int p_5 = 0, pmax_5 = _nelem[j_15]; p_5 < pmax_5; ++p_5)
                        {
                            int e1 = I32[_ptrb[j_15] + p_5];
                            int e2 = I32[_ptrb[j_15] + p_5 + 1];
                            long fidx = I64[_ptre[j_15] + p_5];
                            int ts1 = RI32[_ptrb_1 + (int)fidx];
                            int optri;
                            if (!_dupl)
                                optri = -10000;
                            else
                                optri = I32_1[_optr_bas + (int)fidx];
                            for (int k_1 = e1; k_1 < e2; ++k_1)
                            {
                                RI64[_sp_bas + ts1] = I64[_idxsb[j_15] + k_1];
                                // The weight is applied to the coefficient here and also appended
                                // to the code as PUSH W, MUL, so evaluated code is scaled the same
                                // way.
                                RF64[_cof_base + ts1] = W[j_15] * F64[_cofb[j_15] + k_1];
                                if (_dupl)
                                {
                                    int c1, c2;
                                    if (_ncodeatom[j_15] > 0)
                                    {
                                        c1 = I32[_codeptrb[j_15] + k_1];
                                        c2 = I32[_codeptrb[j_15] + k_1 + 1];
                                        for (int l = c1; l < c2; ++l)
                                        {
                                            RI32[_code_base + optri] = I32[_codeb[j_15] + l];
                                            RF64[_cconst_base + optri] = F64[_cconstb[j_15] + l];
                                            optri++;
                                        }
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH W[i] */
                                        RF64[_cconst_base + optri] = W[j_15];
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
                                    // The code pointer for a term marks where its code ends, so
                                    // the next term's code starts there.
                                    RI32[_codeptr_base + ts1 + 1] = optri;
                                }
                                ts1++;
                            }
                            if (_dupl)
                                I32_1[_optr_bas + (int)fidx] = optri;
                            // Advancing the start pointer leaves it at the element's end once all
                            // operands are written.
                            RI32[_ptrb_1 + (int)fidx] += e2 - e1;
                        }
                    }
                    else
                    {
                        for (int p_6 = 0, pmax_6 = _nelem[j_15]; p_6 < pmax_6; ++p_6)
                        {
                            int e1 = I32[_ptrb[j_15] + p_6];
                            int e2 = I32[_ptrb[j_15] + p_6 + 1];
                            int fidx = p_6;
                            int ts1 = RI32[_ptrb_1 + fidx];
                            int optri;
                            if (!_dupl)
                                optri = -10000;
                            else
                                optri = I32_1[_optr_bas + fidx];
                            for (int k_2 = e1; k_2 < e2; ++k_2)
                            {
                                RI64[_sp_bas + ts1] = I64[_idxsb[j_15] + k_2];
                                RF64[_cof_base + ts1] = W[j_15] * F64[_cofb[j_15] + k_2];
                                if (_dupl)
                                {
                                    int c1, c2;
                                    if (_ncodeatom[j_15] > 0)
                                    {
                                        c1 = I32[_codeptrb[j_15] + k_2];
                                        c2 = I32[_codeptrb[j_15] + k_2 + 1];
                                        for (int l = c1; l < c2; ++l)
                                        {
                                            RI32[_code_base + optri] = I32[_codeb[j_15] + l];
                                            RF64[_cconst_base + optri] = F64[_cconstb[j_15] + l];
                                            optri++;
                                        }
                                        RI32[_code_base + optri] = (int)Opcode.CONST; /* PUSH W[i] */
                                        RF64[_cconst_base + optri] = W[j_15];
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
                                I32_1[_optr_bas + fidx] = optri;
                            RI32[_ptrb_1 + fidx] += e2 - e1;
                        }
                    }

                // After the scatter each pointer entry holds its element's end. Shifting them up
                // one slot and setting slot 0 to 0 gives the usual start/end layout back.
                for (int p_7 = 0, pmax_7 = __nelem; p_7 < pmax_7; ++p_7)
                    RI32[_ptrb_1 + __nelem - p_7] = RI32[_ptrb_1 + __nelem - p_7 - 1];
                RI32[_ptrb_1 + 0] = 0;
            }
            else
            {
                /* Merge sparse operands */
                bool _done = false;
                // Sparse merge: at each step, take the smallest pending index across all operands
                // and append every operand's terms at that index. Operands are taken in argument
                // order.
                int[] _ptr_1 = new int[numarg];
                int _cnt = 0, _ptr1 = 0, _ptr2 = 0;

                while (!_done)
                {
                    long _nextidx = -1;

                    for (int j = 0; j < numarg; ++j)
                        if (_ptr_1[j] < _nelem[j])
                        {
                            if ((_nextidx < 0) || (I64[_ptre[j] + _ptr_1[j]] < _nextidx))
                                _nextidx = I64[_ptre[j] + _ptr_1[j]];
                        }

                    if (_nextidx < 0)
                        _done = true;
                    else
                    {
                        for (int j_16 = 0; j_16 < numarg; ++j_16)
                            if ((_ptr_1[j_16] < _nelem[j_16]) && (_nextidx == I64[_ptre[j_16] + _ptr_1[j_16]]))
                            {
                                int e1 = I32[_ptrb[j_16] + _ptr_1[j_16]];
                                int e2 = I32[_ptrb[j_16] + _ptr_1[j_16] + 1];
                                for (int l = e1; l < e2; ++l)
                                {
                                    RI64[_sp_bas + _ptr2] = I64[_idxsb[j_16] + l];
                                    RF64[_cof_base + _ptr2] = W[j_16] * F64[_cofb[j_16] + l];

                                    if (_dupl)
                                    {
                                        if (_ncodeatom[j_16] > 0)
                                        {
                                            int c1 = I32[_codeptrb[j_16] + l];
                                            int c2 = I32[_codeptrb[j_16] + l + 1];
                                            for (int k_3 = c1; k_3 < c2; ++k_3)
                                            {
                                                RI32[_code_base + _ptr1] = I32[_codeb[j_16] + k_3];
                                                RF64[_cconst_base + _ptr1] = F64[_cconstb[j_16] + k_3];
                                                _ptr1++;
                                            }
                                            RI32[_code_base + _ptr1] = (int)Opcode.CONST; /* PUSH W[i] */
                                            RF64[_cconst_base + _ptr1] = W[j_16];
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
                                _ptr_1[j_16]++;
                            }
                        // Records the end of this element's terms and its index in the sparsity
                        // vector.
                        RI32[_ptrb_1 + _cnt + 1] = _ptr2;
                        RI64[_sp_ptr + _cnt] = _nextidx;
                    }

                    // _cnt is also incremented on the final pass that finds no index left; nothing
                    // is written after it.
                    _cnt++;
                }
            }

            // Releases the scratch storage used for the code offsets.
            xs.Clear();
        }



        public override string ToString()
        {
            evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer().A("ExprWSum([");
            sb.A(Es[0].ToString());
            for (int i = 1, n = Es.Length; i < n; ++i)
                sb.A(",").A(Es[i].ToString());
            return sb.A("])").ToString();
        }
    }
}
