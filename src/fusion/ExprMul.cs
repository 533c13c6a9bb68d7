/*
 * Two multiplication nodes between a parameter and an expression, each evaluating its operand onto
 * ws and then writing to rs a result whose coefficients are all zero and whose value is carried by
 * code. ExprMulParamScalarExpr takes a parameter of any shape and a scalar expression, producing
 * one element per parameter nonzero that repeats the expression's nonzeros; ExprMulParamScalar
 * takes a scalar parameter and keeps the expression's structure. For each result nonzero the code
 * pushes the operand's coefficient, adds the operand's own code if any, pushes the parameter entry
 * and multiplies.
 */
namespace evnerel.fusion {
  /*
    p: param
    e: expr
  */
  
  public class ExprMulParamScalarExpr : BaseExpression {
    Expression E;
    Parameter P;

    /// <summary>
    /// The result takes the parameter's shape; the expression must be scalar, else DimensionError.
    /// </summary>
    public ExprMulParamScalarExpr(Parameter p,Expression e) : base(p.GetShape()) { 
      P = p;
      E = e;
      if (e.GetND() != 0)
        throw new DimensionError("Invalid operand dimensions for multiplication");
    }


    public override void Eval(WorkStack rs,WorkStack ws,WorkStack xs) {
      // The operand is evaluated with the stacks swapped so that it lands on ws; Pop_expr then
      // exposes its header fields, read into locals below.
      E.Eval(ws,rs,xs);ws.Pop_expr();
      int[] I32     = ws.I32;
      long[] I64     = ws.I64;
      double[] F64     = ws.F64;
      int Nd        = ws.Nd;
      if (Nd != 0) throw new DimensionError("Invalid operator shape for multiplication");
      int Nnz       = ws.Nnz;    
      int Ncode     = ws.Ncodeatom;
      int Nidx_base = ws.Nidxs_base;
      int Cof_base  = ws.Cof_base ;
      int Cons_base = ws.Cconst_base ;
      int Codp_base = ws.Codeptr_base ;
      int Code_base = ws.Code_base ;

      int RS_Nd   = P.GetND();
      int RS_Nelem= P.GetNumNonzero();
      // Each parameter nonzero gets a full copy of the expression's nonzeros. Example: 3 parameter
      // nonzeros and a 2-nonzero expression give 3 elements, 6 nonzeros and, without operand code,
      // 18 code atoms (CONST, VAR, MUL per nonzero).
      int RS_Nnz  = Nnz * P.GetNumNonzero();
      bool RS_Sp  = P.GetNumNonzero() < P.GetSize();
      // With operand code, every element copies all Ncode atoms, plus four per nonzero for CONST,
      // ADD, VAR and MUL.
      int RS_Ncode = (Ncode > 0) ? (Ncode*P.GetNumNonzero() + RS_Nnz*4) : RS_Nnz*3;
      
      // Parameter indexes go into scratch space on xs; they are read until the code loops finish,
      // which is why xs.Clear comes last.
      int pi_base = xs.Alloci32(P.GetNumNonzero());
      int[] pidxs = xs.I32;
      P.GetAllIndexes(pidxs,pi_base);
      
      rs.Alloc_expr(RS_Nd,RS_Nelem,RS_Nnz,RS_Sp,RS_Ncode);
      
      long[] O_I64     = rs.I64;
      double[] O_F64     = rs.F64;
      int[] O_I32     = rs.I32;
      int O_Ptr_base  = rs.Ptr_base;
      int O_Nidx_base = rs.Nidxs_base;
      int O_Sp_base   = rs.Sp_base;
      int O_Cof_base  = rs.Cof_base; 
      bool O_Hassp    = rs.Hassp; 
      int O_Shape_base = rs.Shape_base;
      int O_Code_ptr = rs.Codeptr_base; 
      int O_Code_base = rs.Code_base; 
      int O_Cons_base = rs.Cconst_base ;
      
      
      for (int i = 0; i < RS_Nnz; ++i) O_F64[O_Cof_base + i] = 0.0;
      // Elements have equal length, so element i starts at i*Nnz; for the example this gives 0, 2,
      // 4, 6.
      for (int i = 0; i <= RS_Nelem; ++i) O_I32[O_Ptr_base+i] = i*Nnz;
      for (int i = 0; i < RS_Nd; ++i) O_I32[O_Shape_base+i] = P.GetDim(i);
      // Sparsity is stored only when the parameter has fewer nonzeros than its size; the pattern
      // then comes from the parameter itself.
      if (O_Hassp) P.GetSp(O_I64,O_Sp_base);
      for (int i = 0; i < RS_Nnz; ++i) O_I64[O_Nidx_base+i] = -999;
      int O_cof_i = 0;
      // Every element repeats the operand's variable indexes in the same order, overwriting all
      // RS_Nnz placeholder entries.
      for (int i = 0; i < RS_Nelem; ++i) 
        for (int j = 0;j < Nnz; ++j) O_I64[O_Nidx_base+O_cof_i++] = I64[Nidx_base+j];
      if (RS_Ncode > 0)
        O_I32[O_Code_ptr] = 0;
      
      if (Ncode == 0) {
        int d = 0;
        int cd = 0;
        for (int i = 0; i != RS_Nelem; ++i)
          for (int j = 0; j != Nnz; ++j) {
            O_I32[O_Code_base+cd]   = Utils.Code.CONST;
            O_F64[O_Cons_base+cd]   = F64[Cof_base+j];
            cd++;
            O_I32[O_Code_base+cd]   = Utils.Code.VAR;
            O_F64[O_Cons_base+cd]   = pidxs[pi_base+i];
            cd++;
            O_I32[O_Code_base+cd]   = Utils.Code.MUL;
            cd++;
            // The code pointer advances once per result nonzero, so entry d+1 marks where nonzero
            // d's three atoms end.
            O_I32[O_Code_ptr+d+1]  = cd;
            d++;
          }
      } else {
        int cd   = 0;
        int ptrd = 0;
        
        for (int i = 0; i != RS_Nelem; ++i)
          for (int j = 0; j != Nnz; ++j) {
            O_I32[O_Code_base+cd]   = Utils.Code.CONST;
            O_F64[O_Cons_base+cd] = F64[Cof_base+j];
            cd++;
            // The operand's code for its nonzero j is copied atom by atom with its constants, so
            // evaluating it leaves that nonzero's code value above the coefficient before ADD
            // combines them.
            for (int c = I32[Codp_base+j],cE = I32[Codp_base+j+1]; c < cE; ++c) {
              O_I32[O_Code_base+cd]   = I32[Code_base+c];
              O_F64[O_Cons_base+cd]   = F64[Cons_base+c];
              cd++;
            }
            O_I32[O_Code_base+cd] = Utils.Code.ADD;
            cd++;
            // The parameter entry goes in the constant slot of the VAR atom, then MUL scales the
            // sum, giving (coefficient + operand code) times that entry.
            O_I32[O_Code_base+cd] = Utils.Code.VAR;
            O_F64[O_Cons_base+cd] = pidxs[pi_base+i];
            cd++;
            O_I32[O_Code_base+cd] = Utils.Code.MUL;
            cd++;
            O_I32[O_Code_ptr + ptrd+1]   = cd;
            ptrd++;
          }
      }

      xs.Clear();
    }

    public override string ToString() { 
      return new evnerel.fusion.Utils.StringBuffer().A("ExprMulParamScalarExpr(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
    }
  }
  /** e*p */
  public class ExprMulParamScalar : BaseExpression {
    Expression E;
    Parameter P;
    /// <summary>
    /// The result keeps the expression's shape; the parameter must be scalar.
    /// </summary>
    public ExprMulParamScalar(Parameter p,Expression e) : base(e.GetShape()) 
    { 
      P = p;
      E = e;
      if (p.GetND() != 0) 
        throw new DimensionError("Invalid operand dimensions for multiplication");
    }


    public override void Eval(WorkStack rs,WorkStack ws,WorkStack xs) {
      E.Eval(ws,rs,xs); ws.Pop_expr();
      int[] I32       = ws.I32;
      long[] I64       = ws.I64;
      double[] F64       = ws.F64;
      int Nd        = ws.Nd;
      int Nelem   = ws.Nelem;
      int Nnz        = ws.Nnz;
      bool Hassp     = ws.Hassp;
      int Ptr_base   = ws.Ptr_base;
      int Ncode      = ws.Ncodeatom;
      int Shape_base = ws.Shape_base;
      int Sp_base    = ws.Sp_base;
      int Nidx_base  = ws.Nidxs_base;
      int Cof_base   = ws.Cof_base;
      int Cons_base  = ws.Cconst_base;
      int Codp_base  = ws.Codeptr_base;
      int Code_base  = ws.Code_base;
      
      // Structure is unchanged from the operand; code needs three atoms per nonzero, or four per
      // nonzero plus the operand's atoms when it has code.
      int RS_Nd  = ws.Nd;
      int RS_Nelem  = ws.Nelem;
      int RS_Nnz    = ws.Nnz;
      bool RS_Sp    = Hassp;
      int RS_Ncode  = Ncode == 0 ? Nnz*3 : (Nnz*4 + Ncode); 
      
      rs.Alloc_expr(RS_Nd,RS_Nelem,RS_Nnz,RS_Sp,RS_Ncode);
      
      long[] O_I64      = rs.I64;
      double[] O_F64      = rs.F64;
      int[] O_I32      = rs.I32;
      int O_Ptr_base    = rs.Ptr_base;
      int O_Nidx_base   = rs.Nidxs_base;
      int O_Sp_base     = rs.Sp_base;
      int O_Cof_base    = rs.Cof_base;
      bool O_hassp      = rs.Hassp;
      int O_Shape_base  = rs.Shape_base;
      int O_Code_ptr    = rs.Codeptr_base;
      int O_Code_base   = rs.Code_base;
      int O_Cons_base   = rs.Cconst_base;
      
      long pVal  = P.GetIndex(0);
          
      for (int i = 0; i < RS_Nnz; ++i) O_F64[O_Cof_base+i] = 0.0;
      // Row pointers, shape, variable indexes and sparsity are copied as they are, since scaling
      // by one value moves no nonzero.
      for (int i = 0; i <= RS_Nelem; ++i) O_I32[O_Ptr_base+i] = I32[Ptr_base+i];
      for (int i = 0; i < RS_Nd; ++i)     O_I32[O_Shape_base+i] = I32[Shape_base+i];
      for (int i = 0; i < Nnz; ++i)     O_I64[O_Nidx_base+i] = I64[Nidx_base+i];
      if (O_hassp) for (int i = 0; i < Nelem; ++i) O_I64[O_Sp_base+i] = I64[Sp_base+i];


      int rs_cptr = 0;
      
      if (RS_Ncode > 0)
        O_I32[O_Code_ptr] = 0;
      if (Ncode == 0) {
        for (int i = 0; i != Nnz; ++i) {
          O_I32[O_Code_base+rs_cptr] = Utils.Code.CONST;
          O_F64[O_Cons_base+rs_cptr] = F64[Cof_base+i];
          rs_cptr++;
          O_I32[O_Code_base+rs_cptr] = Utils.Code.VAR;
          O_F64[O_Cons_base+rs_cptr] = pVal;
          rs_cptr++;
          O_I32[O_Code_base+rs_cptr] = Utils.Code.MUL;
          rs_cptr++;
          O_I32[O_Code_ptr + i+1]   = rs_cptr;
        }
      } else {
        for (int i = 0; i != Nnz; ++i) {
          O_I32[O_Code_base+rs_cptr] = Utils.Code.CONST;
          O_F64[O_Cons_base+rs_cptr] = F64[Cof_base+i];
          rs_cptr++;
          for (int c = I32[Codp_base+i],cE = I32[Codp_base+i+1]; c < cE; ++c) {
            O_I32[O_Code_base+rs_cptr]  = I32[Code_base+c];
            O_F64[O_Cons_base+rs_cptr]  = F64[Cons_base+c];
            rs_cptr++;
          }
          O_I32[O_Code_base+rs_cptr] = Utils.Code.ADD;
          rs_cptr++;
          O_I32[O_Code_base+rs_cptr] = Utils.Code.VAR;
          O_F64[O_Cons_base+rs_cptr] = pVal;
          rs_cptr++;
          O_I32[O_Code_base+rs_cptr] = Utils.Code.MUL;
          rs_cptr++;
          O_I32[O_Code_ptr + i+1]   = rs_cptr;
        }
      }
      xs.Clear();
    }

    public override string ToString() { 
      return new evnerel.fusion.Utils.StringBuffer().A("ExprMulParamScalar(").A(P.ToString()).A(",").A(E.ToString()).A(")").ToString();
    }
  }
}
