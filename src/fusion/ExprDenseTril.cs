/*
 * Keeps the entries of an expression whose index along Dim0 is at least its index along Dim1, and
 * produces a sparse result that lists every such position. Eval evaluates the child onto ws and
 * splits its shape into five blocks: before, first chosen dimension, between, second chosen
 * dimension, after. It counts the nonzeros and code atoms of the kept positions, allocates the
 * result on rs, and writes all kept sparsity indexes in ascending order. It then fills each
 * position from the child, by merging two ascending index lists for a sparse child or by direct
 * lookup for a dense one. Kept positions with no stored element get zero nonzeros.
 */
using evnerel.fusion.Utils;

namespace evnerel.fusion {
    /** <summary>
     * Extracts the triangular part of an expression with respect to two dimensions of equal size.
     */
    public class ExprDenseTril : BaseExpression {
        /// <summary>
        /// Dimension numbers as given, unordered; the rule kept is index along Dim0 &gt;= index
        /// along Dim1.
        /// </summary>
        private int               Dim0,Dim1;
        private Expression        Expr; 
        /// <summary>
        /// Stores the arguments without validation; the last argument is not read.
        /// </summary>
        public ExprDenseTril(int dim0_, int dim1_, Expression expr_, int unchecked_) : base(expr_.GetShape()) {
            Expr = expr_;
            Dim0 = dim0_; Dim1 = dim1_;
        }
        /// <summary>
        /// Validating constructor: the two dimensions must differ, lie within the child's shape and
        /// have equal extents, else DimensionError is thrown.
        /// </summary>
        public ExprDenseTril(int dim0_, int dim1_, Expression expr_) : 
            this(dim0_,dim1_,expr_,1) {
            int[] shp = expr_.GetShape();
            if (Dim0 == Dim1 || Dim0 < 0 || Dim0 >= shp.Length || Dim1 < 0 || Dim1 >= shp.Length || shp[Dim0] != shp[Dim1]) {
                throw new DimensionError("Invalid dimension definitions");
            }
        }
        public override void Eval(evnerel.fusion.WorkStack rs, evnerel.fusion.WorkStack ws, evnerel.fusion.WorkStack xs) {
            Expr.Eval(ws,rs,xs);
            ws.Pop_expr();
            int         Nd = ws.Nd, Nnz = ws.Nnz, Nelem = ws.Nelem, Ncodeatom = ws.Ncodeatom;
            bool        hassp = ws.Hassp;
            int         Shape_base   = ws.Shape_base, Ptr_base = ws.Ptr_base, Code_base = ws.Code_base, Codeptr_base = ws.Codeptr_base, Cconst_base = ws.Cconst_base, Nidxs_base = ws.Nidxs_base, Sp_base = ws.Sp_base, Cof_base = ws.Cof_base;
            int[]       I32 = ws.I32;
            long[]      I64 = ws.I64;
            double[]    F64 = ws.F64;
            int min_dim = (Dim0 < Dim1 ? Dim0 : Dim1);
            int max_dim = (Dim0 > Dim1 ? Dim0 : Dim1);
            // When Dim0 comes first, block 1 holds Dim0 and the test is major >= minor. Otherwise
            // block 1 holds Dim1 and the test is reversed, so the same entries are kept either
            // way.
            bool higher = Dim0 < Dim1;
            // Check dimensionality
            if (Dim0 == Dim1 || Dim0 < 0 || Dim0 >= Nd || Dim1 < 0 || Dim1 >= Nd ) throw new evnerel.fusion.DimensionError("Invalid symmetry dimensions");
            // These checks repeat the constructor's against the evaluated shape, so they also
            // cover objects built with the unchecked constructor.
            if (I32[Shape_base + Dim0] != I32[Shape_base + Dim1]) throw new evnerel.fusion.DimensionError("Not symmetric in given dimensions");
            // dims[0..4] are the extent products of the five blocks. For example, shape [2,3,4,3]
            // with dimensions 1 and 3 gives [2,3,4,3,1].
            int [] dims = new int[5];
            for (int i=0; i<5; ++i) dims[i] = 1;
            for (int i=0; i<min_dim ; ++i) dims[0] *= I32[Shape_base + i];
            dims[1] = I32[Shape_base + Dim0];
            for (int i=min_dim+1; i<max_dim; ++i) dims[2] = dims[2] * I32[Shape_base + i];
            dims[3] = I32[Shape_base + Dim1];
            for (int i=max_dim+1; i<Nd; ++i) dims[4] = dims[4] * I32[Shape_base + i];
            // Row-major strides of the five blocks; for dims [2,3,4,3,1] they are [36,12,3,1,1].
            int [] stride = new int[5];
            stride[4] = 1;
            for (int i=1; i<5; ++i) stride[5-i-1] = stride[5-i] * dims[5-i];
            int new_nnz = 0;
            // Kept positions: n(n+1)/2 index pairs times the other blocks. For shape [2,3,4,3]
            // this is 2*4*1*6 = 48.
            int new_nelem = dims[0]*dims[2]*dims[4] * (dims[1]*(dims[1]+1)/2);
            int new_ncode = 0;
            // This first pass only counts. It sums the nonzeros of kept elements, and their code
            // atoms as the Codeptr span from the element's first to its last nonzero.
            if(hassp) {
                if (higher) {
                    for (int i=0; i<Nelem; ++i) {
                        // Digits of the linear index in blocks 1 and 3; both extents are equal, so
                        // either one works as the modulus.
                        long x_major = I64[Sp_base + i] / stride[1] % dims[1];
                        long x_minor = I64[Sp_base + i] / stride[3] % dims[1];
                        if (x_major >= x_minor) {
                            new_nnz += (I32[Ptr_base + i+1]-I32[Ptr_base + i]);
                            if (Ncodeatom > 0) new_ncode += (I32[Codeptr_base + I32[Ptr_base + i+1]] - I32[Codeptr_base + I32[Ptr_base + i]]);
                        }
                    }
                } else {
                    for (int i=0; i<Nelem; ++i) {
                        long x_major = I64[Sp_base + i] / stride[1] % dims[1];
                        long x_minor = I64[Sp_base + i] / stride[3] % dims[3];
                        if (x_major <= x_minor) {
                            new_nnz += (I32[Ptr_base + i+1]-I32[Ptr_base + i]);
                            if (Ncodeatom > 0) new_ncode += (I32[Codeptr_base + I32[Ptr_base + i+1]] - I32[Codeptr_base + I32[Ptr_base + i]]);
                        }
                    }
                }
            } else {
                // For a dense child the element number equals the linear index. The loop order
                // i0,i1,i2,j1,i3 follows the strides from largest to smallest, so positions are
                // visited in ascending order.
                if (higher) {
                    for (int i0 = 0; i0 < dims[0]; ++i0) {
                        for (int i1 = 0; i1 < dims[1] ; ++ i1) {
                            for (int i2 = 0; i2 < dims[2]; ++i2) {
                                for (int j1 = 0; j1 <= i1; ++ j1) {
                                    for (int i3 = 0; i3 < dims[4]; ++i3) {
                                        int idx = i0*stride[0] + i1*stride[1]+i2*stride[2]+j1*stride[3]+i3*stride[4];
                                        new_nnz += I32[Ptr_base + idx+1] - I32[Ptr_base + idx];
                                        if (Ncodeatom > 0) new_ncode += I32[Codeptr_base + I32[Ptr_base + idx+1]] - I32[Codeptr_base + I32[Ptr_base + idx]];
                                    }
                                }
                            }
                        }
                    }
                } else {
                    for (int i0 = 0; i0 < dims[0]; ++i0) {
                        for (int i1 = 0; i1 < dims[1] ; ++ i1) {
                            for (int i2 = 0; i2 < dims[2]; ++i2) {
                                for (int j1 = i1; j1 < dims[3]; ++ j1) {
                                    for (int i3 = 0; i3 < dims[4]; ++i3) {
                                        int idx = i0*stride[0] + i1*stride[1]+i2*stride[2]+j1*stride[3]+i3*stride[4];
                                        new_nnz += I32[Ptr_base + idx+1] - I32[Ptr_base + idx];
                                        if (Ncodeatom > 0) new_ncode += I32[Codeptr_base + I32[Ptr_base + idx+1]] - I32[Codeptr_base + I32[Ptr_base + idx]];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Same count as new_nelem; it bounds the merge and fill loops below.
            int nelem_outer = dims[0]*dims[2]*dims[4]*dims[1]*(dims[1]+1)/2;
            // The result is always sparse with exactly new_nelem elements, including kept
            // positions that hold no nonzeros.
            rs.Alloc_expr(Nd, new_nelem, new_nnz, true, new_ncode);
            int rPtr_base   = rs.Ptr_base;
            int rShape_base = rs.Shape_base;
            int rNidxs_base = rs.Nidxs_base;
            int rSp_base    = rs.Sp_base;
            int rCof_base   = rs.Cof_base;
            int rCode_base  = rs.Code_base;
            int rCodeptr_base = rs.Codeptr_base;
            int rCconst_base = rs.Cconst_base;
            int[]       rI32 = rs.I32;
            long[]      rI64 = rs.I64;
            double[]    rF64 = rs.F64;
            // Offsets and code offsets start at zero; each later entry is written as a running
            // total.
            rI32[rPtr_base] = 0;
            if (new_ncode > 0) rI32[rCodeptr_base] = 0;
            for (int i=0; i<Nd; ++i) rI32[rShape_base + i] = I32[Shape_base + i];
            // Calculate new indexes
            {
                // Kept positions are enumerated in the counting pass's order, so the result's
                // sparsity indexes are ascending. The count check guards the closed-form
                // new_nelem.
                if (higher) {
                int cnt = 0;
                for (int i0 = 0; i0 < dims[0]; ++i0) {
                    for (int i1 = 0; i1 < dims[1] ; ++ i1) {
                    for (int i2 = 0; i2 < dims[2]; ++i2) {
                        for (int j1 = 0; j1 <= i1; ++ j1) {
                            for (int i3 = 0; i3 < dims[4]; ++i3) {
                            rI64[rSp_base +     cnt] = i0*stride[0]+i1*stride[1]+i2*stride[2]+j1*stride[3]+i3*stride[4];
                            ++cnt;
                            }
                        }
                    }
                    }
                }
                if (cnt != new_nelem) throw new UnexpectedError("Internal: Invalid nelem");
                } else {
                int cnt = 0;
                for (int i0 = 0; i0 < dims[0]; ++i0) {
                    for (int i1 = 0; i1 < dims[1] ; ++ i1) {
                        for (int i2 = 0; i2 < dims[2]; ++i2) {
                        for (int j1 = i1; j1 < dims[3]; ++ j1) {
                            for (int i3 = 0; i3 < dims[4]; ++i3) {
                                rI64[rSp_base +     cnt] = i0*stride[0]+i1*stride[1]+i2*stride[2]+j1*stride[3]+i3*stride[4];
                                ++cnt;
                            }
                        }
                        }
                    }
                }
                if (cnt != new_nelem) throw new UnexpectedError("Internal: Invalid nelem");
                }
            }

            {
                int cnt_idxs = 0;
                int cnt_ptrb = 0;
                // Two-pointer merge of the child's indexes (k) and the kept positions (cnt), both
                // ascending. A smaller child index lies outside the triangle and is skipped. A
                // smaller kept position has no element and gets an empty range. Equal ones copy
                // that element's nonzeros, coefficients and code atoms.
                if (hassp) {
                    int cnt = 0;
                    int k = 0;
                    while (k < Nelem && cnt < nelem_outer) {
                        if (I64[Sp_base + k] < rI64[rSp_base + cnt]) {
                            ++k;
                        } else if (I64[Sp_base + k] > rI64[rSp_base + cnt]) {
                            rI32[rPtr_base + cnt+1] = cnt_idxs;
                            ++cnt;
                        } else {
                            for (int j = I32[Ptr_base + k] ; j < I32[Ptr_base + k+1] ; ++j) { 
                                rI64[rNidxs_base + cnt_idxs] = I64[Nidxs_base + j];
                                rF64[rCof_base + cnt_idxs]   = F64[Cof_base + j];
                                // Code is copied only when some kept nonzero has atoms; Codeptr
                                // then records the running atom total after each copied nonzero.
                                if (new_ncode > 0) {
                                    for(int j_code=I32[Codeptr_base + j]; j_code<I32[Codeptr_base + j+1] ; ++j_code) {
                                        rI32[rCode_base + cnt_ptrb] = I32[Code_base+j_code];
                                        rF64[rCconst_base + cnt_ptrb] = F64[Cconst_base+j_code];
                                        ++cnt_ptrb;
                                    }
                                    rI32[rCodeptr_base + cnt_idxs+1] = cnt_ptrb;
                                }
                                ++cnt_idxs;
                            }
                            rI32[rPtr_base + cnt+1] = cnt_idxs;
                            ++k;
                            ++cnt;
                        }
                    }
                    // Kept positions after the child's last stored element stay empty.
                    while (cnt < nelem_outer) {
                        rI32[rPtr_base + cnt+1] = cnt_idxs;
                        ++cnt;
                    }
                } else {
                    // For a dense child, the kept position's linear index is itself the child
                    // element to copy from.
                    for (int i=0; i<nelem_outer ; ++i) {
                        long j = rI64[rSp_base + i];
                        for (int kk = I32[Ptr_base + j]; kk < I32[Ptr_base + j+1] ; ++kk) {
                            rI64[rNidxs_base + cnt_idxs] = I64[Nidxs_base + kk];
                            rF64[rCof_base + cnt_idxs] = F64[Cof_base + kk];
                            if (new_ncode > 0) { 
                                for(int j_code=I32[Codeptr_base + kk]; j_code<I32[Codeptr_base + kk+1] ; ++j_code) {
                                    rI32[rCode_base + cnt_ptrb] = I32[Code_base+j_code];
                                    rF64[rCconst_base + cnt_ptrb] = F64[Cconst_base+j_code];
                                    ++cnt_ptrb;
                                }
                                rI32[rCodeptr_base + cnt_idxs+1] = cnt_ptrb;
                            }
                            ++cnt_idxs;
                        }
                        rI32[rPtr_base + i+1] = cnt_idxs;
                    }
                }
                // The nonzeros written must match the counting pass, else an internal error is
                // thrown.
                if (cnt_idxs != new_nnz) throw new UnexpectedError("Internal: Invalid nnz");
            }
        }
        public override string ToString() {
            return new evnerel.fusion.Utils.StringBuffer()
            .A("ExprDenseTril(symdim=(").A(Dim0)
            .A(",").A(Dim1)
            .A("),").A(Expr.ToString())
            .A(")")
            .ToString();
        }
    }
}
