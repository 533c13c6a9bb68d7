/*
 * Converts an expression that may store only some of its elements into one that stores every
 * position of its shape. The child is evaluated onto ws, with rs serving as its work stack, and
 * then popped. The result is pushed on rs with the same shape, nonzeros, coefficients and code
 * atoms. Only the per-element offsets are rebuilt, so positions with no stored element get an
 * empty range.
 */
namespace evnerel.fusion {
    /** <summary>
     * Fills in missing elements.
     */
    public class ExprDense : BaseExpression {
        private Expression Expr;
        
        public ExprDense(Expression expr) : base(expr.GetShape()) {
            Expr = expr;
        }
        public override void Eval(evnerel.fusion.WorkStack rs, evnerel.fusion.WorkStack ws, evnerel.fusion.WorkStack xs) {
            Expr.Eval(ws,rs,xs);
            ws.Pop_expr();
            int         Nd = ws.Nd, Nnz = ws.Nnz, Nelem = ws.Nelem, Ncodeatom = ws.Ncodeatom;
            bool        hassp = ws.Hassp;
            int         Shape_base = ws.Shape_base, Ptr_base = ws.Ptr_base, Code_base = ws.Code_base, Codeptr_base = ws.Codeptr_base, Cconst_base = ws.Cconst_base, Nidxs_base = ws.Nidxs_base, Sp_base = ws.Sp_base, Cof_base = ws.Cof_base;
            int[]       I32 = ws.I32;
            long[]      I64 = ws.I64;
            double[]    F64 = ws.F64;
            int   NI = 1;
            bool  ok = true;
            // NI becomes the product of the extents, and each multiplication is checked by
            // dividing back. For example, 65536*65536 wraps to 0, and 0/65536 != 65536, so
            // LengthError is thrown.
            if (hassp) {
                for(int i = 0; i < Nd; ++i) {
                    int tmpNI = NI * I32[Shape_base + i];
                    ok &= (I32[Shape_base + i] == 0 || tmpNI / I32[Shape_base + i] == NI);
                    NI = tmpNI;
                }
                if (! ok) throw new evnerel.fusion.LengthError("The domain is too large");
            } else {
                NI = Nelem;
            }
            rs.Alloc_expr(Nd, NI,Nnz,false,Ncodeatom);
            int  rShape_base = rs.Shape_base, rPtr_base = rs.Ptr_base, rNidxs_base = rs.Nidxs_base, rCof_base = rs.Cof_base, rCodeptr_base = rs.Codeptr_base, rCode_base = rs.Code_base, rCconst_base = rs.Cconst_base;
            int[]       rI32 = rs.I32;
            long[]      rI64 = rs.I64;
            double[]    rF64 = rs.F64;
            for(int i=0; i<Nd; ++i) rI32[rShape_base + i] = I32[Shape_base + i];
            for(int i=0; i<Nnz; ++i) rI64[rNidxs_base + i] = I64[Nidxs_base + i];
            for(int i=0; i<Nnz; ++i) rF64[rCof_base + i] = F64[Cof_base + i];
            if (Ncodeatom > 0) {
                for(int i=0; i<Nnz+1; ++i) rI32[rCodeptr_base+i]=I32[Codeptr_base+i];
                for(int i=0; i<Ncodeatom; ++i) rI32[rCode_base+i]=I32[Code_base+i];
                for(int i=0; i<Ncodeatom; ++i) rF64[rCconst_base+i]=F64[Cconst_base+i];
            }
            
            // Each stored element's nonzero count is scattered to slot sp+1 and then
            // prefix-summed. For NI=3, indexes [0,2] and offsets [0,2,3], this gives [0,2,0,1] and
            // then [0,2,2,3], leaving position 1 empty. The nonzeros were copied in their original
            // order, so this lines up only with ascending indexes.
            if (hassp) {
                for(int i=0;i<NI+1;++i) rI32[rPtr_base + i] = 0;
                for(int i=0;i<Nelem;++i) rI32[(int)(rPtr_base + I64[Sp_base + i] + 1)] = I32[Ptr_base + i+1] - I32[Ptr_base + i];
                for(int i=0;i<NI;++i) rI32[rPtr_base + i+1] += rI32[rPtr_base + i];
            } else {
                for(int i=0; i<NI+1; ++i) rI32[rPtr_base + i] = I32[Ptr_base + i];
            }
        }

        public override string ToString() {
            return new evnerel.fusion.Utils.StringBuffer()
            .A("ExprDense(").A(Expr.ToString()).A(")")
            .ToString();
        }
    }

}
