/*
 * Base for expression nodes: it holds the node's shape and turns shape queries, element picking,
 * indexing and slicing into wrapper nodes (ExprPick, ExprSlice) around this one, while subclasses
 * supply Eval, which writes the node's evaluated form onto a work stack. PrintStack reads the
 * expression currently described by a work stack's header fields and writes its rows, index lists,
 * coefficients and any per-nonzero code through Debug, so it can be used on any stack whose header
 * describes an expression.
 */
using evnerel.fusion;

namespace evnerel.fusion {
  public abstract class BaseExpression : Expression {
    /// <summary>
    /// Dimensions of the node; its length is the number of dimensions, so an empty array marks a
    /// scalar, and GetSize multiplies the entries through Set.Size.
    /// </summary>
    private int/*DimT*/[] Shape;

    /// <summary>
    /// Implementations leave their result on rs and use ws and xs as scratch stacks for operands
    /// and temporaries.
    /// </summary>
    public abstract void Eval(WorkStack rs,WorkStack ws,WorkStack xs);
    public BaseExpression(int[] shape) { Shape = shape; }
    public override string ToString() { 
      return "Expression()";
    }
    protected internal virtual void PrintStack(WorkStack rs) {
      int[] I32    = rs.I32;
      long[] I64    = rs.I64;
      double[] F64    = rs.F64;
      int Ptr_base = rs.Ptr_base;
      int Nidxs_base = rs.Nidxs_base;
      int Cof_base = rs.Cof_base;
      int Shape_base = rs.Shape_base;
      int Codeptr_base = rs.Codeptr_base;
      int Code_base = rs.Code_base;
      int Cconst_base = rs.Cconst_base;
      int Sp_base    = rs.Sp_base;
      int Nelem    = rs.Nelem;
      int Nnz    = rs.Nnz;
      int Ncode    = rs.Ncodeatom;
      int Nd       = rs.Nd;
      bool Hassp   = rs.Hassp;
      // Negative counts are clamped to zero so the copies below get an empty array instead of
      // failing on allocation.
      int[] shape = new int[Nd > 0 ? Nd : 0];
      for (int i = 0; i < shape.Length; ++i) shape[i] = I32[Shape_base+i];
      // The row pointer has Nelem+1 entries; row i owns the nonzeros from ptr[i] up to but not
      // including ptr[i+1].
      int[] ptr = new int[Nelem+1 > 0 ? Nelem+1 : 0];
      for (int i = 0; i < ptr.Length; ++i) ptr[i] = I32[Ptr_base+i];
      evnerel.fusion.Debug.O()
      .P("### ").P(ToString()).P(" ###").Lf()
      .P("  nelem     = ").P(Nelem).Lf()      
      .P("").P(Nnz).Lf()      
      .P("  hassp     = ").P(Hassp).P(" / ").P(I32[rs.Pi32 - Nd - 4]).Lf()
      .P("  shape     = ").P(shape).Lf().P("")
      .P(ptr).Lf();
      if (rs.Hassp) {
        long[] sp = new long[Nelem > 0 ? Nelem : 0];
        for (int i = 0; i < sp.Length; ++i) sp[i] = I64[Sp_base+i];
        evnerel.fusion.Debug.O().P("").P(sp).Lf();
      }
      for (int i = 0; i < Nelem; ++i) {
        int pb = I32[Ptr_base+i], pe = I32[Ptr_base+i+1];
        long[] nidx = new long[pe > pb ? pe - pb : 0];
        double[] cof = new double[pe > pb ? pe - pb : 0];
        for (int j = pb; j < pe; ++j) {
          nidx[j-pb] = I64[Nidxs_base+j];
          cof[j-pb]  = F64[Cof_base+j];
        }
        evnerel.fusion.Debug.O().P("  row[").P(i).P("]").Lf();
        evnerel.fusion.Debug.O()
        .P("    nidx : ").P(nidx).Lf()
        .P("    cof  : ").P(cof).Lf();
        // Code is stored per nonzero: nonzero j's atoms and their constants lie between Codeptr
        // entries j and j+1, so nothing is printed when the stack holds no code.
        if (Ncode > 0) {
          for (int j = pb; j < pe; ++j) {
            int cb = I32[Codeptr_base+j], ce = I32[Codeptr_base+j+1];
            int[] code = new int[ce > cb ? ce - cb : 0];
            double[] cconst = new double[ce > cb ? ce - cb : 0];
            for (int c = cb; c < ce; ++c) {
              code[c-cb]   = I32[Code_base+c];
              cconst[c-cb] = F64[Cconst_base+c];
            }
            evnerel.fusion.Debug.O().P("      code[").P(I64[Nidxs_base + j]).P("] ")
            .P(code)
            .P(cconst)
            .Lf();
          }
        }
      }
    }

    public virtual Expression Pick(int[,]/*DimT*/ indexrows) { return new ExprPick(this,indexrows); }
    public virtual Expression Pick(int[]/*long*/ indexes) { 
      // Each index becomes its own one-column row, so n indexes pick n separate elements; Index
      // below instead packs them into one row that addresses a single element.
      int[,]/*DimT*/ rs = new int[indexes.Length,1];
      for (int i = 0, ie = indexes.Length; i != ie; ++i) rs[i,0] = indexes[i];
      return new ExprPick(this,rs);
    }
    public virtual Expression Index(int[]/*long*/ indexes) { 
      int[,]/*DimT*/ rs = new int[1,indexes.Length];
      for (int i = 0, ie = indexes.Length; i != ie; ++i) rs[0,i] = indexes[i];
      return new ExprPick(this,rs);
    }
    public virtual Expression Index(int i) {
      int[,]/*DimT*/ rs = new int[1,1];
      rs[0,0] = i;
      return new ExprPick(this,rs);
    }
    public virtual Expression Slice(int[]/*DimT*/ firsta,int[]/*DimT*/ lasta) { 
      return new ExprSlice(this,firsta,lasta);
    }
    public virtual Expression Slice(int/*DimT*/ first,int/*DimT*/ last) { 
      return new ExprSlice(this,new int[]/*DimT*/{first},new int[]/*DimT*/{last});
    }
    public virtual long/*long*/ GetSize() { return Set.Size(Shape); }
    public virtual int/*DimT*/  GetND() { return Shape.Length; }
    public virtual int/*DimT*/  GetDim(int/*DimT*/ d) { return Shape[d]; }
    public virtual int/*DimT*/[] GetShape() { return evnerel.fusion.Utils.Tools.Arraycopy(Shape); }
  }
}
