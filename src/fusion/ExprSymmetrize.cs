/*
 * Replaces an expression by the average of itself and its transpose in two dimensions of equal
 * extent. Off-diagonal positions get half of each of the two mirrored entries, while diagonal
 * positions keep their entries unchanged. Eval evaluates the child onto ws and splits its shape
 * into five blocks around the two dimensions. For a sparse child, it radix-sorts the stored
 * elements by mirrored index in scratch space on xs and merges that order with the original one,
 * first to count and then to write. For a dense child, it walks every position and pairs it with
 * its mirror directly. Halving multiplies coefficients by 0.5 and, when code atoms exist, appends
 * a constant 0.5 and a multiply to each halved nonzero's code.
 */
using System;
using evnerel.fusion.Utils;

namespace evnerel.fusion {
    /** <summary>
     * Symmetrizes an expression in two dimensions of equal size.
     */
    public class ExprSymmetrize : BaseExpression {
        /// <summary>
        /// Held in increasing order, so Dim0 &lt; Dim1 whenever the two differ.
        /// </summary>
        private int               Dim0,Dim1;
        private Expression      Expr; 
        /// <summary>
        /// Unchecked constructor: it orders the two dimensions and skips validation; the last
        /// argument is not read.
        /// </summary>
        public ExprSymmetrize(int dim0_, int dim1_, Expression expr_, int unchecked_) : base(expr_.GetShape()) {
            Expr  = expr_;
            if (dim0_ < dim1_) { Dim0 = dim0_; Dim1 = dim1_; }
            else { Dim0 = dim1_; Dim1 = dim0_; }
        }
        /// <summary>
        /// Validating constructor. Since the dimensions are ordered, Dim0 &gt;= 0 and Dim1 &lt;
        /// rank bound both of them, and equal dimensions or unequal extents raise DimensionError.
        /// </summary>
        public ExprSymmetrize(int dim0_, int dim1_, Expression expr_) : 
            this(dim0_,dim1_,expr_,1) {
            int[] shp = expr_.GetShape();
            if (Dim0 < 0 || Dim0 == Dim1 || Dim1 >= shp.Length || shp[Dim0] != shp[Dim1]) {
                throw new evnerel.fusion.DimensionError("Invalid dimension definitions");
            }
        }
        public override void Eval(evnerel.fusion.WorkStack rs, evnerel.fusion.WorkStack ws, evnerel.fusion.WorkStack xs) {
            // The child's result lands on ws, with rs lent as its work stack; this node's own
            // result is then built on rs.
            Expr.Eval(ws,rs,xs);
            ws.Pop_expr();
            int         maxnelem_perdim = 0, Nd = ws.Nd, Nnz = ws.Nnz, Nelem = ws.Nelem, Ncodeatom = ws.Ncodeatom; 
            
            bool        hassp = ws.Hassp;
            
            int         Shape_base   = ws.Shape_base, Ptr_base = ws.Ptr_base, Code_base = ws.Code_base, Codeptr_base = ws.Codeptr_base, Cconst_base = ws.Cconst_base, Nidxs_base = ws.Nidxs_base, Sp_base = ws.Sp_base, Cof_base = ws.Cof_base;
            int[]       I32 = ws.I32;
            long[]      I64 = ws.I64;
            double[]    F64 = ws.F64;
            // The largest radix digit sizes the counting buffer used by the radix sort: a single
            // extent, or the product of the extents before Dim0 (block 0) or between Dim0 and Dim1
            // (block 2).
            int blk0 = 1, blk2 = 1;
            for(int i = 0; i < Nd; ++i) {
                int n_i = I32[Shape_base + i];
                if (n_i > maxnelem_perdim) maxnelem_perdim = n_i;
                if (i < Dim0) blk0 *= n_i;
                else if (i > Dim0 && i < Dim1) blk2 *= n_i;
            }
            maxnelem_perdim = Math.Max(maxnelem_perdim, Math.Max(blk0, blk2));

            // Allocate work buffers
            int buf_ids = xs.Alloci32(Nelem);
            int buf_swap = xs.Alloci32(Nelem);
            int buf_cnts  = xs.Alloci32(maxnelem_perdim+1);
            int buf_index = xs.Alloci64(Nelem);
            int []   I32_xs = xs.I32;
            long []L64_xs = xs.I64;

            {
                int new_ncode = 0, new_nelem = 0, new_nnz = 0;
                int[] dims   = new int[5];
                for (int i=0; i<5; ++i) dims[i] = 1;
                for (int i=0; i<Dim0; ++i) dims[0] *= I32[Shape_base + i];
                dims[1] = I32[Shape_base + Dim0];
                for (int i=Dim0+1; i<Dim1; ++i) dims[2]=dims[2] * I32[Shape_base + i];
                dims[3] = I32[Shape_base + Dim1];
                for (int i=Dim1+1; i<Nd; ++i) dims[4] = dims[4] *I32[Shape_base + i];
                // Row-major strides of the five blocks; shape [2,2] gives dims [1,2,1,2,1] and
                // strides [4,2,2,1,1].
                long [] stride = new long[5];
                stride[4] = 1L;
                for (int i=1; i<5; ++i) stride[5-i-1] = stride[5-i] * dims[5-i];
                
                // Sparse child: buf_ids starts as the identity order of the stored elements.
                if (hassp) {
                    {
                        int  tmp  = buf_ids;
                        for (int i = 0; i < Nelem; ++i) I32_xs[tmp + i]=i;
                    }
                    {
                        
                        int tbuf  = buf_swap;
                        // LSD radix sort by mirrored index, least significant digit first. In the
                        // mirrored index, block 1 sits at block 3's stride, so the passes run over
                        // blocks 1, 2, 3 and then 0. Block 4 needs no pass: each pass is stable
                        // and starts from the child's ascending order, so elements equal in blocks
                        // 0 to 3 stay ordered by block 4.
                        int [] ordering = new int[]{1, 2, 3, 0};
                        for (int idx = 0; idx < 4; ++idx) {
                            int i = ordering[idx];
                            long istride = stride[i];
                            int  idim   = dims[i];
                            // A block of extent 1 has a single digit value, so its pass would not
                            // change the order and is skipped.
                            if (idim > 1) {
                                {
                                    // Counting sort: zero idim+1 counters, count each digit at
                                    // slot digit+1, then prefix-sum so counter d holds the first
                                    // output slot for digit d.
                                    for (int n_i = 0; n_i < idim+1; ++n_i) I32_xs[buf_cnts + n_i]=0;
                                }
                                {
                                    for (int n_i = 0; n_i < Nelem; ++n_i) ++I32_xs[(int)(buf_cnts + I64[Sp_base + I32_xs[buf_ids + n_i]]/istride%idim+1)];
                                }
                                {
                                    { for (int n_i = 0; n_i < idim; ++n_i) I32_xs[buf_cnts + n_i+1]+=I32_xs[buf_cnts + n_i]; }
                                }
                                {
                                    // Ids are placed in their current order and each counter is
                                    // bumped after use, so equal digits keep their relative order
                                    // and the pass is stable.
                                    for (int n_i = 0; n_i < Nelem; ++n_i) {
                                        int m_j = I32_xs[buf_ids + n_i];
                                        long m_inj = I64[Sp_base+m_j]/istride%idim;
                                        (I32_xs)[tbuf + I32_xs[(int)(buf_cnts + m_inj)]] = m_j;
                                        I32_xs[(int)(buf_cnts + m_inj)]+=1;
                                    }
                                    // Swaps buffers so buf_ids always holds the latest ordering.
                                    int tmp=buf_ids;
                                    buf_ids = tbuf;
                                    tbuf = tmp;
                                }
                            }
                        }
                    }
                    {
                        // Mirrored index of each element, stored by the element's original
                        // position: the block-1 and block-3 digits swap strides. For shape [2,2],
                        // index 1 (row 0, column 1) maps to 2 and 2 maps to 1, while the diagonal
                        // indexes 0 and 3 map to themselves.
                        for(int n_i = 0; n_i < Nelem; ++n_i) {
                            long sp_i = I64[Sp_base + n_i];
                            L64_xs[buf_index + n_i] = sp_i/stride[0]%dims[0]*stride[0] + sp_i/stride[1]%dims[1]*stride[3] + sp_i/stride[2]%dims[2]*stride[2] + sp_i/stride[3]%dims[3]*stride[1] + sp_i/stride[4]%dims[4]*stride[4];
                        }
                    }
                    
                    // Counting merge of two ascending streams: k_xs walks the child's own indexes,
                    // and n_xs walks the elements in mirrored order, with i_xs the element at that
                    // step. Each step yields one result element, so new_nelem is the size of the
                    // union of original and mirrored positions.
                    int n_xs = 0;
                    int k_xs = 0;
                    while (k_xs < Nelem || n_xs < Nelem) {
                        int i_xs = I32_xs[buf_ids + n_xs];
                        // Only the original entry occupies this position. It adds its nonzeros,
                        // plus two code atoms per nonzero for the halving when code exists.
                        if (k_xs < Nelem && (n_xs == Nelem || I64[Sp_base + k_xs] < L64_xs[buf_index + i_xs])) {
                            new_nnz += I32[Ptr_base + k_xs+1] - I32[Ptr_base + k_xs];
                            if (Ncodeatom > 0) new_ncode += I32[Codeptr_base + I32[Ptr_base + k_xs+1]] - I32[Codeptr_base + I32[Ptr_base + k_xs]] + 2*(I32[Ptr_base + k_xs+1]-I32[Ptr_base + k_xs]);
                            ++new_nelem;
                            ++k_xs;
                        } else if (n_xs < Nelem && (k_xs == Nelem || I64[Sp_base + k_xs] > L64_xs[buf_index + i_xs])) {
                            new_nnz += I32[Ptr_base + i_xs+1] - I32[Ptr_base + i_xs];
                            if (Ncodeatom > 0) new_ncode += I32[Codeptr_base + I32[Ptr_base + i_xs+1]] - I32[Codeptr_base + I32[Ptr_base + i_xs]] + 2*(I32[Ptr_base + i_xs+1] - I32[Ptr_base + i_xs]);
                            ++new_nelem;
                            ++n_xs;
                        } else if (k_xs != i_xs) {
                            new_nnz += I32[Ptr_base + k_xs+1] - I32[Ptr_base + k_xs];
                            new_nnz += I32[Ptr_base + i_xs+1] - I32[Ptr_base + i_xs];
                            if (Ncodeatom > 0) {
                                new_ncode += I32[Codeptr_base + I32[Ptr_base + k_xs+1]] - I32[Codeptr_base + I32[Ptr_base + k_xs]] + 2*(I32[Ptr_base + k_xs+1]-I32[Ptr_base + k_xs]);
                                new_ncode += I32[Codeptr_base + I32[Ptr_base + i_xs+1]] - I32[Codeptr_base + I32[Ptr_base + i_xs]] + 2*(I32[Ptr_base + i_xs+1]-I32[Ptr_base + i_xs]);
                            }
                            ++new_nelem;
                            ++n_xs;
                            ++k_xs;
                        } else {
                            new_nnz += I32[Ptr_base + k_xs+1] - I32[Ptr_base + k_xs];
                            if (Ncodeatom > 0) new_ncode += I32[Codeptr_base + I32[Ptr_base + k_xs+1]] - I32[Codeptr_base + I32[Ptr_base + k_xs]];
                            ++new_nelem;
                            ++n_xs;
                            ++k_xs;
                        }
                    }
                    
                    // Allocates a sparse result sized by the counting pass.
                    rs.Alloc_expr(Nd,new_nelem,new_nnz,true,new_ncode);
                    
                    int rPtr_base   = rs.Ptr_base;
                    int rNidxs_base = rs.Nidxs_base;
                    int rShape_base = rs.Shape_base;
                    int rSp_base    = rs.Sp_base;
                    int rCof_base   = rs.Cof_base;
                    int rCode_base  = rs.Code_base;
                    int rCodeptr_base = rs.Codeptr_base;
                    int rCconst_base = rs.Cconst_base;
                    int[]       rI32 = rs.I32;
                    long[]      rI64 = rs.I64;
                    double[]    rF64 = rs.F64;

                    for (int i=0;i<Nd;++i) rI32[rShape_base + i] = I32[Shape_base + i];
                    rI32[rPtr_base] = 0;
                    if (new_ncode > 0) rI32[rCodeptr_base] = 0;
                    {
                        int n_nnz = 0;
                        int n_ptr = 0;
                        int n_elm = 0;
                        n_xs = 0;
                        k_xs = 0;
                        rI32[rPtr_base] = 0;
                        // Same merge as the counting pass, now writing. Halved entries get
                        // coefficient*0.5, and with code their atoms are followed by CONST 0.5 and
                        // MUL; a diagonal element is copied unchanged.
                        while (k_xs < Nelem || n_xs < Nelem) {
                            int i_xs = I32_xs[buf_ids + n_xs];
                            if (k_xs < Nelem && (n_xs == Nelem || ((I64[Sp_base + k_xs] < L64_xs[buf_index + i_xs])))) {
                                if (new_ncode == 0) {
                                    for (int kk=I32[Ptr_base+k_xs]; kk<I32[Ptr_base+k_xs+1]; ++kk) {
                                        rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                        rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                        ++n_nnz;
                                    }
                                } else {
                                    for(int kk=I32[Ptr_base+k_xs];kk<I32[Ptr_base+k_xs+1];++kk) {
                                        rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                        rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                        for(int l=I32[Codeptr_base+kk];l<I32[Codeptr_base+(kk+1)];++l) {
                                            rI32[rCode_base + n_ptr] = I32[Code_base+l];
                                            rF64[rCconst_base + n_ptr] = F64[Cconst_base+l];
                                            ++n_ptr;
                                        }
                                        // Two extra atoms per halved nonzero, matching the
                                        // 2-per-nonzero term added in the counting pass.
                                        rI32[rCode_base + n_ptr] = (int)Opcode.CONST;
                                        rF64[rCconst_base + n_ptr] = 0.5;
                                        ++n_ptr;
                                        rI32[rCode_base + n_ptr] = (int)Opcode.MUL;
                                        ++n_ptr;
                                        rI32[rCodeptr_base + n_nnz+1] = n_ptr;
                                        ++n_nnz;
                                    }
                                }
                                // An original-only element keeps the child's sparsity index.
                                rI64[rSp_base + n_elm] = I64[Sp_base + k_xs];
                                rI32[rPtr_base + n_elm+1] = n_nnz;
                                ++n_elm;
                                ++k_xs;
                            } else if (n_xs < Nelem && (k_xs == Nelem || I64[Sp_base + k_xs] > L64_xs[buf_index + i_xs])) {
                                if (new_ncode == 0) {
                                    for (int kk=I32[Ptr_base+i_xs]; kk<I32[Ptr_base+i_xs+1]; ++kk) {
                                        rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                        rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                        ++n_nnz;
                                    }
                                } else {
                                    for(int kk=I32[Ptr_base+i_xs];kk<I32[Ptr_base+i_xs+1];++kk) {
                                        rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                        rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                        for(int l=I32[Codeptr_base+kk];l<I32[Codeptr_base+(kk+1)];++l) {
                                            rI32[rCode_base + n_ptr] = I32[Code_base+l];
                                            rF64[rCconst_base + n_ptr] = F64[Cconst_base+l];
                                            ++n_ptr;
                                        }
                                        rI32[rCode_base + n_ptr] = (int)Opcode.CONST;
                                        rF64[rCconst_base + n_ptr] = 0.5;
                                        ++n_ptr;
                                        rI32[rCode_base + n_ptr] = (int)Opcode.MUL;
                                        ++n_ptr;
                                        rI32[rCodeptr_base + n_nnz+1] = n_ptr;
                                        ++n_nnz;
                                    }
                                }
                                // A mirror-only element is placed at the mirrored index of i_xs.
                                rI64[rSp_base + n_elm] = L64_xs[buf_index + i_xs];
                                rI32[rPtr_base + n_elm+1] = n_nnz;
                                ++n_elm;
                                ++n_xs;
                            } else {
                                // The original at k_xs and the mirror of i_xs share this index.
                                // Both halves go into one result element, original nonzeros first,
                                // then the mirror's.
                                if (k_xs != i_xs) {
                                    if (new_ncode == 0) {
                                        for (int kk=I32[Ptr_base + k_xs]; kk<I32[Ptr_base + k_xs+1]; ++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                            ++n_nnz;
                                        }
                                        for (int kk=I32[Ptr_base + i_xs]; kk<I32[Ptr_base + i_xs+1]; ++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                            ++n_nnz;
                                        }
                                    
                                    } else {
                                        for(int kk=I32[Ptr_base+k_xs];kk<I32[Ptr_base+k_xs+1];++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                            for(int l=I32[Codeptr_base+kk];l<I32[Codeptr_base+(kk+1)];++l) {
                                                rI32[rCode_base + n_ptr] = I32[Code_base+l];
                                                rF64[rCconst_base + n_ptr] = F64[Cconst_base+l];
                                                ++n_ptr;
                                            }
                                            rI32[rCode_base + n_ptr] = (int)Opcode.CONST;
                                            rF64[rCconst_base + n_ptr] = 0.5;
                                            ++n_ptr;
                                            rI32[rCode_base + n_ptr] = (int)Opcode.MUL;
                                            ++n_ptr;
                                            rI32[rCodeptr_base + n_nnz+1] = n_ptr;
                                            ++n_nnz;
                                        }
                                        for(int kk=I32[Ptr_base+i_xs];kk<I32[Ptr_base+i_xs+1];++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk]*0.5;
                                            for(int l=I32[Codeptr_base+kk];l<I32[Codeptr_base+(kk+1)];++l) {
                                                rI32[rCode_base + n_ptr] = I32[Code_base+l];
                                                rF64[rCconst_base + n_ptr] = F64[Cconst_base+l];
                                                ++n_ptr;
                                            }
                                            rI32[rCode_base + n_ptr] = (int)Opcode.CONST;
                                            rF64[rCconst_base + n_ptr] = 0.5;
                                            ++n_ptr;
                                            rI32[rCode_base + n_ptr] = (int)Opcode.MUL;
                                            ++n_ptr;
                                            rI32[rCodeptr_base + n_nnz+1] = n_ptr;
                                            ++n_nnz;
                                        }
                                    }
                                    rI64[rSp_base + n_elm] = I64[Sp_base + k_xs];
                                    rI32[rPtr_base + n_elm+1] = n_nnz;
                                    ++n_elm;
                                    ++k_xs;
                                    ++n_xs;
                                } else {
                                    // Diagonal element: coefficients and code are copied
                                    // unchanged.
                                    if (new_ncode == 0) {
                                        for (int kk=I32[Ptr_base+k_xs]; kk<I32[Ptr_base+k_xs+1]; ++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk];
                                            ++n_nnz;
                                        }
                                    } else {
                                        for(int kk=I32[Ptr_base+k_xs];kk<I32[Ptr_base+k_xs+1];++kk) {
                                            rI64[rNidxs_base + n_nnz] = I64[Nidxs_base+kk];
                                            rF64[rCof_base + n_nnz] = F64[Cof_base+kk];
                                            for(int l=I32[Codeptr_base+kk];l<I32[Codeptr_base+(kk+1)];++l) {
                                                rI32[rCode_base + n_ptr] = I32[Code_base+l];
                                                rF64[rCconst_base + n_ptr] = F64[Cconst_base+l];
                                                ++n_ptr;
                                            }
                                            rI32[rCodeptr_base + n_nnz+1] = n_ptr;
                                            ++n_nnz;
                                        }
                                    }
                                    rI64[rSp_base + n_elm] = I64[Sp_base + k_xs];
                                    rI32[rPtr_base + n_elm+1] = n_nnz;
                                    ++n_elm;
                                    ++k_xs;
                                    ++n_xs;
                                }
                            }
                        }
                        // The written nonzero count must match the counting pass, else an internal
                        // error is thrown.
                        if (n_nnz != new_nnz) {
                            throw new UnexpectedError("Internal: Invalid nzi");
                        }
                        
                    }
                } else {
                    // Dense child: the result is dense with the same element count. Counting
                    // starts as if every nonzero appears twice, each copy with four extra atoms in
                    // total. Diagonal positions, which appear once without extra atoms, are
                    // subtracted below. For a 2x2 child with one nonzero per element, new_nnz = 8
                    // - 2 = 6.
                    new_nelem = Nelem;
                    new_nnz = Nnz*2;
                    new_ncode = (Ncodeatom > 0 ? 2*Ncodeatom+4*Nnz : 0);
                    {
                        // Visits each diagonal position: the same index l in blocks 1 and 3, for
                        // every combination of the other blocks.
                        for(int i = 0; i < dims[0]; ++i) {
                            for(int j = 0; j < dims[2]; ++j) {
                                for(int k = 0; k < dims[4]; ++k) {
                                    for(int l = 0; l < dims[1]; ++l) {
                                        long nidx = i*stride[0]+l*stride[1]+j*stride[2]+l*stride[3]+k*stride[4];
                                        new_nnz -= I32[Ptr_base + nidx+1] - I32[Ptr_base + nidx];
                                        // Removes a diagonal element's second copy of its atoms
                                        // together with the four extra atoms assumed for it.
                                        if (Ncodeatom > 0) new_ncode -= I32[Codeptr_base + I32[Ptr_base + nidx+1]] - I32[Codeptr_base + I32[Ptr_base + nidx]] + 4*(I32[Ptr_base + nidx+1] - I32[Ptr_base + nidx]);
                                    }
                                }
                            }
                        }
                    }
                    rs.Alloc_expr(Nd,new_nelem,new_nnz,false,new_ncode);
                    
                    int rPtr_base   = rs.Ptr_base;
                    int rShape_base = rs.Shape_base;
                    int rNidxs_base = rs.Nidxs_base;
                    int rCof_base   = rs.Cof_base;
                    int rSp_base    = rs.Sp_base;
                    int rCode_base  = rs.Code_base;
                    int rCodeptr_base = rs.Codeptr_base;
                    int rCconst_base = rs.Cconst_base;
                    int[]       rI32 = rs.I32;
                    long[]      rI64 = rs.I64;
                    double[]    rF64 = rs.F64;
                    // n_j counts result nonzeros, n_p code atoms, and n_xs result elements.
                    int n_j=0, n_p=0,n_xs = 0;
                    
                    for (int i=0;i<Nd;++i) rI32[rShape_base + i] = I32[Shape_base + i];
                    rI32[rPtr_base] = 0;
                    if (new_ncode > 0) rI32[rCodeptr_base] = 0;
                    {
                        // cnt_j walks child elements in linear order, which matches the i,j,k,l,m
                        // loop over blocks 0 to 4. Result element n_xs is therefore the same
                        // position as child element cnt_j.
                        int cnt_j = 0;
                        for (int i=0; i<dims[0]; ++i)
                            for (int j=0; j<dims[1]; ++j)
                                for (int k=0; k<dims[2]; ++k)
                                    for (int l=0; l<dims[3]; ++l)
                                        for (int m=0; m<dims[4]; ++m) {
                                            // Diagonal position: copied unchanged.
                                            if (j == l) {
                                                if (new_ncode == 0) {
                                                    for (int k1=I32[Ptr_base+cnt_j];k1<I32[Ptr_base+(cnt_j+1)];++k1) {
                                                        rI64[rNidxs_base + n_j]     = I64[Nidxs_base+k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1];
                                                        ++n_j;
                                                    }
                                                } else {
                                                    for(int k1=I32[Ptr_base+cnt_j];k1<I32[Ptr_base+(cnt_j+1)];++k1) {
                                                        rI64[rNidxs_base + n_j] = I64[Nidxs_base+k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1];
                                                        for(int k2=I32[Codeptr_base+k1];k2<I32[Codeptr_base+(k1+1)];++k2) {
                                                            rI32[rCode_base + n_p]        = I32[Code_base+k2];
                                                            rF64[rCconst_base + n_p]      = F64[Cconst_base+k2];
                                                            ++n_p;
                                                        }
                                                        rI32[rCodeptr_base + n_j+1] = n_p;
                                                        ++n_j;
                                                    }
                                                }
                                                rI32[rPtr_base + n_xs+1] = n_j;
                                                ++cnt_j;
                                            } else {
                                                // Off-diagonal: idx is the mirrored position, with
                                                // the block-1 and block-3 indexes swapped; in a 2x2
                                                // child, position 1 pairs with 2. Half of each is
                                                // written, this element's nonzeros first.
                                                long idx = i*stride[0] + l*stride[1] + k*stride[2] + j*stride[3] + m*stride[4];
                                                
                                                if(new_ncode == 0) {
                                                    for (int k1=I32[Ptr_base+cnt_j];k1<I32[Ptr_base+(cnt_j+1)];++k1) {
                                                        rI64[rNidxs_base + n_j]     = I64[Nidxs_base + k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1]*0.5;
                                                        ++n_j;
                                                    }
                                                    for (int k1=I32[(int)(Ptr_base+idx)]; k1<I32[(int)(Ptr_base+(idx+1))]; ++k1) {
                                                        rI64[rNidxs_base + n_j]     = I64[Nidxs_base+k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1]*0.5;
                                                        ++n_j;
                                                    }
                                                } else {
                                                    for(int k1=I32[Ptr_base+cnt_j];k1<I32[Ptr_base+(cnt_j+1)];++k1) {
                                                        rI64[rNidxs_base + n_j]     = I64[Nidxs_base+k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1]*0.5;
                                                        for(int k2=I32[Codeptr_base+k1];k2<I32[Codeptr_base+(k1+1)];++k2) {
                                                            rI32[rCode_base + n_p]        = I32[Code_base+k2];
                                                            rF64[rCconst_base + n_p]      = F64[Cconst_base+k2];
                                                            ++n_p;
                                                        }
                                                        rI32[rCode_base + n_p]        = (int)Opcode.CONST;
                                                        rF64[rCconst_base + n_p]      = 0.5;
                                                        ++n_p;
                                                        rI32[rCode_base + n_p]        = (int)Opcode.MUL;
                                                        ++n_p;
                                                        rI32[rCodeptr_base + n_j+1] = n_p;
                                                        ++n_j;
                                                    }
                                                    for(int k1=I32[(int)(Ptr_base+idx)]; k1<I32[(int)(Ptr_base+idx+1)]; ++k1) {
                                                        rI64[rNidxs_base + n_j]     = I64[Nidxs_base+k1];
                                                        rF64[rCof_base + n_j] = F64[Cof_base+k1]*0.5;
                                                        for(int k2=I32[Codeptr_base+k1];k2<I32[Codeptr_base+k1+1];++k2) {
                                                            rI32[rCode_base + n_p]        = I32[Code_base+k2];
                                                            rF64[rCconst_base + n_p]      = F64[Cconst_base+k2];
                                                            ++n_p;
                                                        }
                                                        rI32[rCode_base + n_p]        = (int)Opcode.CONST;
                                                        rF64[rCconst_base + n_p]      = 0.5;
                                                        ++n_p;
                                                        rI32[rCode_base + n_p]        = (int)Opcode.MUL;
                                                        ++n_p;
                                                        rI32[rCodeptr_base + n_j+1] = n_p;
                                                        ++n_j;
                                                    }
                                                }
                                                rI32[rPtr_base + n_xs+1] = n_j;
                                                ++cnt_j;
                                            }
                                            ++n_xs;
                                        }
                        // Both counts must match the sizes computed before allocation, else an
                        // internal error is thrown.
                        if (n_j != new_nnz) throw new UnexpectedError("Internal: Invalid nnz");
                        if (n_xs != new_nelem) throw new UnexpectedError("Internal: Invalid nelem");
                    }
                }
            }
            // Releases the scratch buffers taken from xs.
            xs.Clear();
            // Reloads rs's header fields from the result just written, so the checks read its Nnz,
            // Nelem and Ptr_base. The last offset must equal Nnz and the first must be zero.
            rs.Peek_expr();
            if (rs.Nnz != rs.I32[rs.Ptr_base + rs.Nelem]) throw new UnexpectedError("Internal: Invalid ptr");
            if( rs.I32[rs.Ptr_base] != 0) throw new UnexpectedError("Internal: Invalid ptr");
        }
        public override String ToString() {
            return new evnerel.fusion.Utils.StringBuffer()
                .A("ExprSymmetrize(symdim=(").A(Dim0)
                .A(",").A(Dim1)
                .A("),")
                .A(Expr.ToString())
                .A(")")
                .ToString();
        }
    }
}
