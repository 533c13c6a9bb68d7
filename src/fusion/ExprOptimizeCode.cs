/*
 * Simplifies the per-nonzero postfix code of an inner expression's result, then rebuilds that
 * result without the nonzeros that became empty. Eval evaluates the wrapped expression onto ws and
 * pops it. If the result has no code atoms, Eval copies it unchanged; otherwise it runs
 * Compress_code over every nonzero. Compress_code turns each nonzero's code into a tree of nodes
 * in xs scratch space, folding constant subtrees and simple identities, and writes the tree back
 * out in postfix order into xs, changing the coefficient array of ws in place. Eval then counts
 * the surviving nonzeros and rows, allocates the result on rs, copies them over and checks the
 * counts it predicted.
 */
using System;

namespace evnerel.fusion {
    /// <summary>
    /// Wraps an expression and simplifies the code that is stored per nonzero. It folds constant
    /// subtrees into CONST atoms, moves constant-only terms into the coefficient, and drops nonzeros
    /// whose coefficient and code both end up zero.
    /// </summary>
    public class ExprOptimizeCode : BaseExpression
    {
        /// <summary>
        /// Inner expression, evaluated first on every Eval call.
        /// </summary>
        private Expression Expr;
  
        /// <summary>
        /// The shape comes from the inner expression, because simplifying code does not change
        /// which indexes the result covers.
        /// </summary>
        public ExprOptimizeCode(Expression expr) : base(expr.GetShape())
        {
            this.Expr = expr;
        }//constructor

        /// <summary>
        /// Works on n nonzeros whose code atoms lie in code and code_consts from ptr[i] to
        /// ptr[i+1]. For each nonzero it builds nodes: a kind in coptim, a value in cconst, and a
        /// child list in ccodes from cptr[k] to cptr[k+1]; nstack holds the node indexes of pending
        /// operands. The rewritten code of nonzero i goes to the target arrays between target
        /// pointer entries i and i+1. A code that folds to a constant is added into fixterm[i]
        /// instead.
        /// </summary>
        private static void Compress_code(WorkStack xs, int n, int[] code, int code_base, int[] ptr, int ptr_base, double[] fixterm, int fixterm_base,
                                          double[] code_consts, int code_consts_base, int target_code_base, int target_const_base, int target_ptr_base) {
            // m is where the last nonzero's code ends in ptr; every scratch array below is sized
            // from it and reused for each nonzero.
            int m = ptr[ptr_base+n];
            int nstack = xs.Alloci32(m+2);
            int stackptr = 0;
            int ccodes = xs.Alloci32(m+2);
            // cptr needs one slot more than the node arrays, because the children of node k end at
            // cptr[k+1].
            int cptr   = xs.Alloci32(m+3);
            int cconst = xs.Allocf64(m+2);
            // coptim holds each node's kind: an atom code for operators and leaves, or CONST for
            // values that were folded.
            int coptim = xs.Alloci32(m+2); //Associated optimizer code

            int ccount = 0;

            //No optimized code yet
            int pos_ok = -1;

            int[] ixs = xs.I32; double[] dxs = xs.F64;
            int[] xs_i32 = ixs; double[] xs_f64 = dxs;
            // The xs stack pointers are saved here so they can be put back once all nonzeros are
            // done.
            int[] src_i32 = ixs; int src_p32 = xs.Pi32; int src_p64 = xs.Pi64; int src_pf64 = xs.Pf64;
            // The first nonzero's output starts at offset zero of the target code.
            src_i32[target_ptr_base] = 0;
            int target_p = 0;

            for (int i = 0; i < n; ++i) {
                int eptr = ptr[ptr_base+i+1];
                int bptr = ptr[ptr_base+i];
                // Once pos_ok holds a position, a malformed code was met, and later nonzeros are
                // neither processed nor written.
                if (pos_ok < 0) {
                    // Node and stack state start over for each nonzero, so node indexes are local
                    // to it.
                    stackptr = 0;
                    ccount = 0;
                    ixs[cptr] = 0;
                    // Node kinds are set to a marker value that matches no real code, so that
                    // stale kinds from the previous nonzero are not read as CONST.
                    for (int k = 0; k < eptr-bptr; ++k) xs_i32[coptim+k]= -9999;

                    for (int pos = bptr; pos < eptr; ++pos) {
                        int code_i = code[code_base+pos];
                        double code_f64 = code_consts[code_consts_base+pos];
                        // NOP atoms are skipped entirely and create no node.
                        if (code_i != BinCodeEnv.NOP) {
                            // A constant becomes a leaf node; its value later lets operators that
                            // take it be folded.
                            if (code_i == BinCodeEnv.CONST) {
                                xs_i32[coptim+ccount] = BinCodeEnv.CONST;
                                dxs[cconst+ccount] = code_f64;
                                ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                // The leaf's node index is pushed as an operand.
                                ixs[nstack+stackptr] = ccount;
                                ++stackptr;
                                ++ccount;
                            }//if
                            else if (code_i == BinCodeEnv.VAR) {
                                ixs[coptim+ccount] = code_i;
                                dxs[cconst+ccount] = code_f64;
                                ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                ixs[nstack+stackptr] = ccount;
                                ++stackptr;
                                ++ccount;
                            }//if
                            else if (code_i == BinCodeEnv.ADD) {
                                // Binary operators pop the right operand k2 first, then the left
                                // operand k1.
                                if (stackptr >= 2) {
                                    int k2 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    int k1 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    // Two constants fold into one CONST node holding their sum;
                                    // for example, 2 and 3 give 5.
                                    if (ixs[coptim+k1] == BinCodeEnv.CONST && ixs[coptim+k2] == BinCodeEnv.CONST) {
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = dxs[cconst+k1] + dxs[cconst+k2];
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else if (ixs[coptim+k1] == BinCodeEnv.CONST && dxs[cconst+k1] <= 0.0 && dxs[cconst+k1] >= 0.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        dxs[cconst+ccount] = 0.0;
                                        ixs[nstack+stackptr] = k2;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else if (ixs[coptim+k2] == BinCodeEnv.CONST && dxs[cconst+k2] <= 0.0 && dxs[cconst+k2] >= 0.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[nstack+stackptr] = k1;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else {
                                        // General case: a new ADD node with the two operand nodes
                                        // as its children, in left-right order.
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount] + 2;
                                        ixs[ccodes+ixs[cptr+ccount]] = k1;
                                        ixs[ccodes+ixs[cptr+ccount]+1] = k2;
                                        ixs[coptim+ccount] = code_i;
                                        dxs[cconst+ccount] = code_f64;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    } //if
                                }//if
                                else {
                                    // Too few operands marks the code as malformed; the error is
                                    // raised after the loop.
                                    pos_ok = pos;
                                }//if
                            }//if
                            else if (code_i == BinCodeEnv.MUL) {
                                if (stackptr >= 2) {
                                    int k2 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    int k1 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    // A constant times a constant folds to their product.
                                    if (ixs[coptim+k1] == BinCodeEnv.CONST && ixs[coptim+k2] == BinCodeEnv.CONST) {
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = dxs[cconst+k1] * dxs[cconst+k2];
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    } else if (ixs[coptim+k1] == BinCodeEnv.CONST && dxs[cconst+k1] <= 0.0 && dxs[cconst+k1] >= 0.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = 0.0;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    } else if (ixs[coptim+k2] == BinCodeEnv.CONST && dxs[cconst+k2] <= 0.0 && dxs[cconst+k2] >= 0.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = 0.0;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    } else if (ixs[coptim+k2] == BinCodeEnv.CONST && dxs[cconst+k2] <= 1.0 && dxs[cconst+k2] >= 1.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount] + 1;
                                        ixs[nstack+stackptr] = k1;
                                        ++stackptr;
                                        ++ccount;
                                    } else if (ixs[coptim+k1] == BinCodeEnv.CONST && dxs[cconst+k1] <= 1.0 && dxs[cconst+k1] >= 1.0) {
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount] + 1;
                                        ixs[nstack+stackptr] = k2;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else {
                                        // General case: a MUL node with both operands as its
                                        // children.
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount] + 2;
                                        ixs[ccodes+ixs[cptr+ccount]] = k1;
                                        ixs[ccodes+ixs[cptr+ccount]+1] = k2;
                                        ixs[coptim+ccount] = BinCodeEnv.MUL;
                                        dxs[cconst+ccount] = code_f64;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                }//if
                                else {
                                    pos_ok = pos;
                                }//if
                            }
                            else if (code_i == BinCodeEnv.NEG) {
                                if (stackptr >= 1) {
                                    int k1 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    // Negating a constant folds to a CONST node with the opposite
                                    // sign.
                                    if (ixs[coptim+k1] == BinCodeEnv.CONST) {
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = - (dxs[cconst+k1]);
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else {
                                        // The non-constant case keeps the NEG code, with the
                                        // operand as the only child.
                                        ixs[coptim+ccount] = code[code_base+pos];
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount]+1;
                                        ixs[ccodes+ixs[cptr+ccount]] = k1;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                }//if
                                else {
                                    pos_ok = pos;
                                }//if
                            }
                            else if (code_i == BinCodeEnv.INV) {
                                if (stackptr >= 1) {
                                    int k1 = ixs[nstack+stackptr-1];
                                    --stackptr;
                                    // Inverting a constant folds to 1/x; under IEEE double
                                    // division a zero constant gives infinity rather than an
                                    // exception.
                                    if (ixs[coptim+k1] == BinCodeEnv.CONST) {
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = 1.0/(dxs[cconst+k1]);
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else {
                                        ixs[coptim+ccount] = code[code_base+pos];
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount]+1;
                                        ixs[ccodes+ixs[cptr+ccount]] = k1;
                                        ixs[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                }//if
                                else {
                                    pos_ok = pos;
                                }//if
                            }
                            else if (code_i == BinCodeEnv.SUM) {
                                // SUM stores its operand count in its constant slot; the cast
                                // drops any fraction.
                                int i_arity = (int) code_f64;
                                if (i_arity < 0) {
                                    pos_ok = pos;
                                }//if
                                else if (i_arity > stackptr) {
                                    pos_ok = pos;
                                }//if
                                else if (i_arity == 0) {
                                    ixs[coptim+ccount] = BinCodeEnv.CONST;
                                    dxs[cconst+ccount] = 0.0;
                                    ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                    ixs[nstack+stackptr] = ccount;
                                    ++stackptr;
                                    ++ccount;
                                }//if
                                else if (i_arity == 1) {
                                    // A one-term SUM is its operand, which stays on the stack as
                                    // the result.
                                }//if
                                else {
                                    // Now we have at least two elements on the stack
                                    // Remove those of them, which are constant
                                    int[] indexes = new int[i_arity];
                                    // Operands are read from the top of the stack down, so
                                    // indexes[0] is the last operand pushed.
                                    for (int q = 0; q < i_arity; ++q)   indexes[q] = xs_i32[nstack+stackptr-1-q];
                                    stackptr -= i_arity;
                                    // Gather all CONST atoms to the front
                                    int front = 0;
                                    int back = i_arity-1;
                                    // Partitions the operands so that CONST atoms come first. It
                                    // is not a stable sort, but the order of terms in a sum does
                                    // not affect its value.
                                    while (front < back) {
                                        while (front < back && xs_i32[coptim+indexes[front]] == BinCodeEnv.CONST)   ++front;
                                        while (front < back && xs_i32[coptim+indexes[back]] != BinCodeEnv.CONST)   --back;
                                        if (front < back) {
                                            int indextemp;
                                            indextemp = indexes[front];
                                            indexes[front] = indexes[back];
                                            indexes[back]  = indextemp;
                                            ++front;
                                            --back;
                                        }//if
                                    }//while

                                    // Realize constant part of the sum
                                    double sum = 0.0;
                                    int num_const = 0;
                                    // After partitioning, the leading CONST operands are summed,
                                    // and num_const counts them.
                                    for (; num_const < i_arity && xs_i32[coptim+indexes[num_const]] == BinCodeEnv.CONST; ++num_const)   sum += xs_f64[cconst+indexes[num_const]];
                                    // The new SUM holds the non-constant operands, plus one merged
                                    // CONST when any constants were present. With operands CONST
                                    // 2, VAR and CONST 3, this gives num_const 2, sum 5 and
                                    // num_atm 3-2+1 = 2.
                                    int num_atm = num_const > 0 ? i_arity-num_const+1 : i_arity;

                                    // Finally, append a new atom representing the constant term
                                    if (num_const < 2) {
                                        // There are at most one CONST atom (apart from the composed one we will add)
                                        for (int k = 0; k < i_arity; ++k) {
                                            // With fewer than two constants, merging gains
                                            // nothing, so all operands become children of a SUM of
                                            // the same arity.
                                            xs_i32[ccodes+xs_i32[cptr+ccount]+k] = indexes[k];
                                        }//for
                                        xs_i32[cptr+ccount+1] = ixs[cptr+ccount] + i_arity;
                                        xs_i32[coptim+ccount] = BinCodeEnv.SUM;
                                        xs_f64[cconst+ccount] = i_arity;
                                        xs_i32[nstack+stackptr] = ccount;
                                        ++stackptr;
                                        ++ccount;
                                    }//if
                                    else {
                                        // The merged constants become one CONST node. It is pushed
                                        // on the stack directly only when every operand was
                                        // constant.
                                        ixs[coptim+ccount] = BinCodeEnv.CONST;
                                        dxs[cconst+ccount] = sum;
                                        ixs[cptr+ccount+1] = ixs[cptr+ccount];
                                        ccount++;

                                        if (num_const == i_arity) {
                                            ixs[nstack+stackptr] = ccount-1;
                                            ++stackptr;
                                        }//if
                                        else {
                                            // The merged CONST node becomes the first child of the
                                            // new SUM, followed by the remaining operands; in the
                                            // example above, the SUM holds CONST 5 and the VAR
                                            // node.
                                            ixs[ccodes+ixs[cptr+ccount]] = ccount-1;

                                            for (int k = num_const; k < i_arity; ++k) {
                                                ixs[ccodes+ixs[cptr+ccount]+k-num_const+1] = indexes[k];
                                            }//for

                                            ixs[cptr+ccount+1] = ixs[cptr+ccount] + num_atm;
                                            ixs[coptim+ccount] = BinCodeEnv.SUM;
                                            dxs[cconst+ccount] = num_atm;
                                            ixs[nstack+stackptr] = ccount;
                                            ++ccount;
                                            ++stackptr;
                                        }//if
                                    }//if
                                }//if
                            }//if
                            else {
                                pos_ok = pos;
                            }//if
                        }//if
                    }//for
                }//if

                // A well-formed code leaves exactly one node, the root, on the stack; any other
                // count marks failure.
                if (pos_ok < 0 && stackptr != 1) {
                    pos_ok = ccount;
                }//if

                if (pos_ok < 0) {
                    // sstart is where this nonzero's output begins, directly after the previous
                    // nonzero's output.
                    int sstart = target_p;
                    int sstop = sstart;

                    // A root that folded to a constant is added to the coefficient, and the code
                    // is replaced by the single atom with code 10 and constant 0.0. For example,
                    // CONST 2, CONST 3, MUL adds 6 to fixterm[i].
                    if (ixs[coptim+ixs[nstack+stackptr-1]] == BinCodeEnv.CONST) {
                        fixterm[fixterm_base+i] += dxs[cconst+ixs[nstack+stackptr-1]];
                        xs_i32[target_code_base+sstop] = 10;
                        xs_f64[target_const_base+sstop] = 0.0;
                        ++sstop;
                    }//if
                    else {
                        // A coefficient that is not zero is moved into the code as the atoms ADD and
                        // CONST(coef) so that it is not lost. The coefficient is then cleared.
                        if (0.0 < fixterm[fixterm_base+i] || fixterm[fixterm_base+i] < 0.0) {
                            xs_i32[target_code_base+sstop] = BinCodeEnv.ADD;
                            ++sstop;
                            xs_i32[target_code_base+sstop] = BinCodeEnv.CONST;
                            xs_f64[target_const_base+sstop] = fixterm[fixterm_base+i];
                            ++sstop;
                            fixterm[fixterm_base+i] = 0.0;
                        }//if

                        // Depth-first walk from the root: each node is emitted before its children
                        // are pushed left to right, so the right subtree is emitted first. The
                        // sequence comes out as the exact reverse of postfix order.
                        while (stackptr > 0) {
                            int sk0 = ixs[nstack+stackptr-1];
                            --stackptr;
                            int code0_i = ixs[coptim+sk0];
                            double code0_f64 = dxs[cconst+sk0];
                            xs_i32[target_code_base+sstop] = code0_i;
                            xs_f64[target_const_base+sstop] = code0_f64;
                            ++sstop;

                            // Children are pushed in stored order, so the last child is popped and
                            // emitted next.
                            for (int spt = ixs[cptr+sk0]; spt < ixs[cptr+sk0+1]; ++spt) {
                                ixs[nstack+stackptr] = ixs[ccodes+spt];
                                ++stackptr;
                            }//for
                        }//while

                        // Reversing the emitted span gives postfix order. For ADD over VAR a and
                        // VAR b, the walk emits ADD, b, a, and the reversal gives a, b, ADD. A
                        // coefficient prefix ADD, CONST(c) ends up as a trailing CONST(c), ADD, so
                        // the code adds c to the tree's value.
                        for (int lo = sstart, hi = sstop - 1; lo < hi; ++lo, --hi) {
                            int tmpi32 = xs_i32[target_code_base+lo];
                            double tmpf64 = xs_f64[target_const_base+lo];
                            xs_i32[target_code_base+lo]  = xs_i32[target_code_base+hi];
                            xs_f64[target_const_base+lo] = xs_f64[target_const_base+hi];
                            xs_i32[target_code_base+hi]  = tmpi32;
                            xs_f64[target_const_base+hi] = tmpf64;
                        }//for
                    }//if
                    // The target pointer for i+1 marks the end of nonzero i's code, which is where
                    // the next nonzero starts.
                    src_i32[target_ptr_base+(i+1)] = sstop;
                    target_p = sstop;
                }//if
            }//for

            // The pointers are restored before the error check, so they are reset even when an
            // exception follows.
            xs.Pi32 = src_p32; xs.Pi64 = src_p64; xs.Pf64 = src_pf64;

            if (pos_ok >= 0)
                throw new UnexpectedError("Internal error: Invalid parameterization code list");
        }//private void compress_code


        /// <summary>
        /// Evaluates the inner expression, simplifies its code and writes the result to rs. ws
        /// receives the intermediate result, and xs holds the compressed code between the two
        /// passes.
        /// </summary>
        public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
        {
            // The inner expression gets ws as its result stack, so its output lands on ws rather
            // than on rs.
            this.Expr.Eval(ws, rs, xs);
            // Popping makes the inner result's sizes and base offsets readable through ws.
            ws.Pop_expr();
            int nd = ws.Nd;
            int shp = ws.Shape_base;
            int nrows = ws.Nelem;
            int nnz = ws.Nnz;
            bool hassp = ws.Hassp;
            int ncodeatoms = ws.Ncodeatom;
            int ptr = ws.Ptr_base;
            int sp = ws.Sp_base;
            int idxs = ws.Nidxs_base;
            int cof = ws.Cof_base;
            int code = ws.Code_base;
            int codeptr = ws.Codeptr_base;
            int codeconsts = ws.Cconst_base;

            int[] i32 = ws.I32;
            long[] i64 = ws.I64;
            double[] f64 = ws.F64;

            // Without code atoms there is nothing to simplify, so every array is copied unchanged
            // and no code is allocated.
            if (ncodeatoms == 0) {
                rs.Alloc_expr(nd,nrows,nnz,hassp,0);
                int ptr_base1 = rs.Ptr_base;
                int sp_base1 = rs.Sp_base;
                int nidxs_base1 = rs.Nidxs_base;
                int cof_base1 = rs.Cof_base;
                int shape_base1 = rs.Shape_base;
                int[] rs_i32 = rs.I32;
                long[] rs_i64 = rs.I64;
                double[] rs_f64 = rs.F64;

                for (int i = 0; i < nrows+1; ++i) rs_i32[ptr_base1+i]= i32[ptr+i];
                
                for (int i = 0; i < nd; ++i) rs_i32[shape_base1+i]= i32[shp+i];
                
                for (int i = 0; i < nnz; ++i) rs_i64[nidxs_base1+i]= i64[idxs+i];
                
                for (int i = 0; i < nnz; ++i) rs_f64[cof_base1+i]= f64[cof+i];
                
                if (hassp) {
                    for (int i = 0; i < nrows; ++i) rs_i64[sp_base1+i]= i64[sp+i];
                }
                }
            else {
                // Each nonzero's compressed code can be up to two atoms longer than its input (the
                // ADD and CONST that carry a nonzero coefficient), hence the extra nnz*2.
                int compressedcode = xs.Alloci32(ncodeatoms+nnz*2);
                int compressedcodeptr = xs.Alloci32(nnz+1);
                int compressedconsts = xs.Allocf64(ncodeatoms+nnz*2);
                // Besides filling the compressed arrays in xs, this changes the coefficients in ws
                // in place: folded constants are added to them, and coefficients moved into code
                // are cleared.
                Compress_code(xs,nnz,
                              i32,code,
                              i32,codeptr,
                              f64,cof,
                              f64,codeconsts,
                              compressedcode,compressedconsts,compressedcodeptr);

                int[] xs_i32 = xs.I32;
                double[] xs_f64 = xs.F64;

                // Calculate size of result value
                int totalcode = 0;
                int totalnnz = 0;
                int projelem = 0;
                // The first pass counts kept nonzeros, code atoms and nonempty rows. It uses the
                // same three-way test as the copy pass, so the totals match what that pass writes.
                for (int i = 0; i < nrows; ++i) {
                int rownnz = 0;
                for (int pos = i32[ptr+i]; pos < i32[ptr+i+1]; ++pos) {
                    // After compression, a nonzero coefficient means the code folded to a
                    // constant, so the code is the single atom 10 and counts as one atom.
                    if (f64[cof+pos] < 0.0 || 0.0 < f64[cof+pos]) {
                        ++totalnnz;
                        ++rownnz;
                        ++totalcode;
                    } else if (xs_i32[compressedcodeptr+pos+1] - xs_i32[compressedcodeptr+pos] > 1) {
                        ++totalnnz;
                        ++rownnz;
                        totalcode += xs_i32[compressedcodeptr+pos+1] - xs_i32[compressedcodeptr+pos];
                    } else if (xs_i32[compressedcode+xs_i32[compressedcodeptr+pos]] != 10)   {
                        ++rownnz;
                        ++totalcode;
                        ++totalnnz;
                    }//if
                }//for
                // Only rows with at least one kept nonzero appear in the result.
                if (rownnz > 0)   ++projelem;
                }
                
                bool hasspres = false;
                {
                    // The element count is a long, so the product of large dimensions does not
                    // overflow int.
                    long size = 1;
                    for (int i = 0; i < nd; ++i) size *= i32[shp+i];
                    
                    // The result is sparse whenever fewer rows survive than the shape has
                    // elements; with shape {2,3} and four kept rows, it is sparse.
                    hasspres = size > projelem;
                }

                // The result has one row per kept row and is sized exactly by the counts from the
                // first pass.
                rs.Alloc_expr(nd,projelem,totalnnz,hasspres,totalcode);
                int ptr_base2 = rs.Ptr_base;
                int sp_base2 = rs.Sp_base;
                int shape_base2 = rs.Shape_base;
                int idxs_base2 = rs.Nidxs_base;
                int cof_base2 = rs.Cof_base;
                int code_base2 = rs.Code_base;
                int codeptr_base2 = rs.Codeptr_base;
                int codeconsts_base2 = rs.Cconst_base;
                int[] rs_i32 = rs.I32;
                long[] rs_i64 = rs.I64;
                double[] rs_f64 = rs.F64;

                for (int i = 0; i < nd; ++i) rs_i32[shape_base2+i]= i32[shp+i];
                
                // totalcode is zero only when every nonzero was dropped, so the result has no rows
                // and no nonzeros, and this copy writes only ptr[0].
                if (totalcode == 0) {
                    for (int i = 0; i < totalnnz; ++i) rs_i64[idxs_base2+i]= i64[idxs+i];
                    
                    for (int i = 0; i < totalnnz; ++i) rs_f64[cof_base2+i]= f64[cof+i];
                    
                    for (int i = 0; i < projelem+1; ++i) rs_i32[ptr_base2+i]= i32[ptr+i];

                    if (hassp) {
                        
                        for (int i = 0; i < projelem; ++i) rs_i64[sp_base2+i]= i64[sp+i];
                    
                    }
                    }
                else {
                    // consti counts code atoms written, nnzi counts nonzeros written and rowi
                    // counts rows written.
                    int consti = 0;
                    int nnzi = 0;
                    int rowi = 0;
                    rs_i32[ptr_base2] = 0;
                    if (totalcode > 0) {
                        rs_i32[codeptr_base2] = 0;
                    }//if
                    for (int i = 0; i < nrows; ++i) {
                    int rownnz = 0;
                    for (int pos = i32[ptr+i]; pos < i32[ptr+i+1]; ++pos) {
                        if (f64[cof+pos] < 0.0 || 0.0 < f64[cof+pos]) {
                            {
                                rs_i64[idxs_base2+nnzi]=i64[idxs+pos];
                                rs_f64[cof_base2+nnzi]=f64[cof+pos];
                                // Only the first compressed atom is copied, which is the whole
                                // code in this case.
                                rs_i32[code_base2+consti]=xs_i32[compressedcode+xs_i32[compressedcodeptr+pos]];
                                rs_f64[codeconsts_base2+consti]=xs_f64[compressedconsts+xs_i32[compressedcodeptr+pos]];
                                ++consti;
                                rs_i32[codeptr_base2+nnzi+1]=consti;
                                ++nnzi;
                                ++rownnz;
                                }
                            }
                        else if (xs_i32[compressedcodeptr+pos+1] - xs_i32[compressedcodeptr+pos] > 1 || xs_i32[compressedcode+xs_i32[compressedcodeptr+pos]] != 10)  {
                            {
                                rs_i64[idxs_base2+nnzi]=i64[idxs+pos];
                                rs_f64[cof_base2+nnzi]=0.0;
                                for (int j = xs_i32[compressedcodeptr+pos]; j < xs_i32[compressedcodeptr+pos+1]; ++j) {
                                    {
                                        rs_i32[code_base2+consti]=xs_i32[compressedcode+j];
                                        rs_f64[codeconsts_base2+consti]=xs_f64[compressedconsts+j];
                                        ++consti;
                                        }}
                                rs_i32[codeptr_base2+nnzi+1]=consti;
                                ++nnzi;
                                ++rownnz;
                                }
                            }//if
                    }//for
                    if (rownnz > 0) {
                    {
                    // The row's end pointer is set only for kept rows, so dropped rows take no
                    // slot.
                    rs_i32[ptr_base2+rowi+1]=nnzi;
                    // A sparse result takes the row's index from the input's sp, or, when the input
                    // was dense, the row's position itself.
                    if (hasspres)   rs_i64[sp_base2+rowi]= hassp ? i64[sp+i] : i;
                    ++rowi;
                    }
                    }//if
                    }
                    // Checks that the copy pass wrote exactly the counts the first pass predicted.
                    if (rowi != projelem)
                        throw new evnerel.fusion.UnexpectedError("Internal: Incorrect result nelem");
                    else if (nnzi != totalnnz)
                        throw new evnerel.fusion.UnexpectedError("Internal: Incorrect result nnz");
                    else if (consti != totalcode)
                        throw new evnerel.fusion.UnexpectedError("Internal: Incorrect result num code atoms");
                    else if (totalcode > 0 && rs_i32[codeptr_base2+totalnnz] != totalcode) throw new evnerel.fusion.UnexpectedError("Internal: Incorrect codeptr");
                }//if
            }//if
        }

        public override String ToString()
        {
            return new evnerel.fusion.Utils.StringBuffer().A("ExprOptimizeCode(").A(Expr.ToString()).A(")").ToString();            
        }//string
    }//class
}//namespace
