/*
 * Represents a tensor of model parameters as a shape, an optional list Sp of the row-major linear
 * positions of stored entries, and Nidxs, which gives one model parameter index per stored entry.
 * Values are not held here: GetValue and the SetValue overloads pass Nidxs to the Model, which
 * reads or stores the values. Index, Slice and Reshape build new objects on the same Model from
 * selected entries. Eval writes the tensor as an expression in which each entry is a one-atom VAR
 * code carrying its parameter index. Lookups scan Sp in order and stop at the first position not
 * below the target, so they expect Sp to be ascending.
 */
using System;

namespace evnerel.fusion
{

public class ParameterImpl : Parameter, Expression
{
  private long Size;
  private int[] Nidxs;
  /// <summary>
  /// A null Sp means dense: Nidxs then has one entry per element, in row-major order.
  /// </summary>
  private long[] Sp;
  private int[] Shape;
  private Model Model;

  /// <summary>
  /// The new object shares the Shape, Sp and Nidxs arrays with other, and only the Model differs;
  /// Clone uses this.
  /// </summary>
  protected internal ParameterImpl(ParameterImpl other, Model model)
  {
    this.Model = model;
    this.Shape  = other.Shape;
    this.Sp     = other.Sp;
    this.Size   = other.Size;
    this.Nidxs  = other.Nidxs;
  }

  /// <summary>
  /// Sp is stored as given, shape and nidxs go through Arraycopy, and Size is computed from the
  /// shape.
  /// </summary>
  protected internal ParameterImpl(Model model, int[] shape, long[] sp, int[] nidxs)
  {
    this.Model = model;
    this.Shape  = evnerel.fusion.Utils.Tools.Arraycopy(shape);
    this.Sp     = sp;
    this.Size   = evnerel.fusion.Set.Size(shape);
    this.Nidxs  = evnerel.fusion.Utils.Tools.Arraycopy(nidxs);
  }//ParameterImpl

  public virtual Parameter Clone(Model m) 
  {
    return new ParameterImpl(this,m);
  }

  public override string ToString()
  {
    evnerel.fusion.Utils.StringBuffer a = new evnerel.fusion.Utils.StringBuffer().A("Parameter((");
    if (Shape.Length > 0)
    {
          a.A(Shape[0]);
          for (int i = 1; i < Shape.Length; ++i)
          {
          a.A(",").A(Shape[i]);
    }
    }
    a.A(")");
    if (Sp != null)
      a.A(",sparse");
    a.A(")");
    return a.ToString();
  }//ToString

  public virtual Expression Pick(int[,] indexrows)
  {
  throw new evnerel.fusion.UnimplementedError("Not implemented");}

  public virtual Expression Pick(int[] indexes)
  {
  throw new evnerel.fusion.UnimplementedError("Not implemented");}

  public virtual Expression Index(int[] indexes)
  {
         if (Shape.Length != indexes.Length)
        throw new evnerel.fusion.DimensionError("Index has incorrect dimension");
      for (int i = 0; i < indexes.Length; ++i)
      {
         if (indexes[i] < 0 || indexes[i] >= Shape[i])
        throw new evnerel.fusion.IndexError("Index out of bounds");
      }

    if (Sp == null)
    {
      // Fully dense tensor
      int nd = indexes.Length;
      // Row-major linear index built in Horner form from the first axis on. With shape {2,3} and
      // indexes {1,2} it gives offset 1*3+2 = 5.
      long offset = indexes[0];
      for (int i = 1; i < nd; ++i)   offset = offset * Shape[i] + indexes[i];
      // The result is a scalar (empty shape) that refers to that one parameter.
      return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[(int)offset]});
    }//if
    else
    {
      // Sparse tensor: Requested index may be in Sp
      int nd = indexes.Length;
      long offset = indexes[0];
      for (int i = 1; i < nd; ++i)   offset = offset * Shape[i] + indexes[i];
      int j = 0;
      // Linear scan over Sp that stops at the first position not below offset; a match is found
      // only if Sp is ascending.
      for (; j < Sp.Length && Sp[j] < offset; ++j)
      {
      }
      if (j < Sp.Length && Sp[j] == offset)
      {
        return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[j]});
      }
      else
      {
        // An element not stored in Sp yields a sparse scalar with no entries.
        return new ParameterImpl(Model,new int[]{},new long[]{},new int[]{});
      }
    }//else
  }//index

  public virtual Expression Index(int i)
  {
       if (Shape.Length != 1)
      throw new evnerel.fusion.DimensionError("Index has incorrect dimension");

    if (i < 0 || i >= Shape[0])
      throw new evnerel.fusion.IndexError("Index out of bounds");

    if (Sp == null)
      return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[i]});
    else
    {
      int j = 0;
      // Same scan as the multi-index overload, with i itself as the linear position.
      for (; j < Sp.Length && Sp[j] < i; ++j)
      {
      }
      if (j < Sp.Length && Sp[j] == i)
      {
        return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[j]});
      }
      else
      {
        return new ParameterImpl(Model,new int[]{},new long[]{},new int[]{});
      }
    }
  }//index

  /// <summary>
  /// Writes one row per stored entry, each with one nonzero of index 0, coefficient 0 and a single
  /// VAR code atom. ptr and codeptr both run 0,1,...,nnz, so row i, nonzero i and code atom i line
  /// up.
  /// </summary>
  public virtual void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
  {
    int nd = Shape.Length;
    int nnz = Nidxs.Length;
    bool hassp = Sp != null;
    rs.Alloc_expr(nd,nnz,Nidxs.Length,hassp,Nidxs.Length);
    int[] i32 = rs.I32; long[] i64 = rs.I64; double[] f64 = rs.F64;
    int ptr_base = rs.Ptr_base;
    int nidxs_base = rs.Nidxs_base;
    int cof_base = rs.Cof_base;
    int shape_base = rs.Shape_base;
    int codeptr_base = rs.Codeptr_base;
    int code_base = rs.Code_base;
    int cconst_base = rs.Cconst_base;
    int sp_base = rs.Sp_base;

    //ptr[] = {0}
    i32[ptr_base+0] = 0;
    for (int i = 0; i < nd; ++i)   i32[shape_base+i] = Shape[i];
    for (int i = 0; i < nnz; ++i)   i64[nidxs_base+i] = 0;
    for (int i = 0; i < nnz; ++i) f64[cof_base+i] = 0.0;
    for (int i = 0; i < nnz+1; ++i) i32[ptr_base+i] = i;
    if (nnz > 0)
    {
      for (int i = 0; i < nnz+1; ++i) i32[codeptr_base+i] = i;
    }

    if (hassp)
    {
      // A sparse result keeps the stored positions as its row indexes.
      for (int i = 0; i < nnz; ++i) i64[sp_base+i] = Sp[i];
    }

    for (int i = 0; i < nnz; ++i)
    {
      // VAR together with a constant stands for a reference to a parameter. The index is stored
      // as a double, which keeps its exact value for any int.
      i32[code_base+i] = Utils.Code.VAR;
      f64[cconst_base+i] = Nidxs[i];
    }
  }//Eval

  public virtual void GetSp(long[] dest, int offset)
  {
    // Fills dest from offset with the stored positions, or with 0..n-1 when dense, so callers get
    // positions either way.
    if (Sp != null)
    {
      for (int i = 0; i < Sp.Length; ++i)   dest[i+offset] = Sp[i];
      return;
    }

    for (int i = 0; i < Nidxs.Length; ++i)   dest[i+offset] = i;
  }//getSp

  public virtual bool IsSparse()
  {
    return Sp != null;
  }//IsSparse

  public virtual Parameter Slice(int[] astart, int[] astop)
  {
    if (astart.Length != astop.Length || astart.Length != Shape.Length)
      throw new evnerel.fusion.DimensionError("Invalid index dimension");

    int nd = astart.Length;
    for (int i = 0; i < nd; ++i)
    {
      if (astart[i] < 0 || astart[i] >= astop[i] || astop[i] > this.Shape[i])
        throw new evnerel.fusion.IndexError("Invalid index");
    }

    // Calculate offsets
    long[] offsets = new long[nd];
    // Row-major strides: for shape {2,3,4}, offsets becomes {12,4,1}.
    offsets[nd-1] = 1;
    for (int i = 1; i < nd; ++i)
          offsets[nd-i-1] = offsets[nd-i] * Shape[nd-i];
    // Calculate coordinates
    int[] k = new int[nd];
    int[] astop_astart = new int[nd];
    for (int i = 0; i < nd; ++i)
      astop_astart[i] = astop[i] - astart[i];

    // Count nonzeros
    if (Sp == null)
    {
      // A dense slice keeps every element of the box, so its count is the product of the extents.
      int new_nnz = 1;
      for (int i = 0; i < nd; ++i)   new_nnz *= astop_astart[i];
      int[] new_nidxs = new int[new_nnz];
      int c = 0;
      for (int i = 0; i < Nidxs.Length; ++i)
      {
        // Check inclusion / exclusion
        // Recovers the coordinates of entry i from its linear position. For shape {2,3,4} and
        // position 17 this gives 17/12%2 = 1, 17/4%3 = 1, 17%4 = 1.
        for (int j = 0; j < nd; ++j)   k[j] = (int) (i / offsets[j] % Shape[j]);
        bool incl = true;
        for (int j = 0; j < nd; ++j)   incl = incl && astart[j] <= k[j] && k[j] < astop[j];
        // Entries are visited in row-major order, so the kept ones fill the new box in its own
        // row-major order.
        if (incl)
        {
          new_nidxs[c] = Nidxs[i];
          ++c;
        }
      }
      return new ParameterImpl(Model,astop_astart,null,new_nidxs);
    }
    else
    {
      // The sparse case counts matches first to size the arrays, then fills them in a second,
      // identical scan.
      int new_nnz = 0;
      for (int i = 0; i < Nidxs.Length; ++i)
      {
        // Check inclusion / exlusion
        for (int j = 0; j < nd; ++j)   k[j] = (int) (Sp[i] / offsets[j] % Shape[j]);
        bool incl = true;
        for (int j = 0; j < nd; ++j)   incl = incl && astart[j] <= k[j] && k[j] < astop[j];
        if (incl)
          ++new_nnz;
      }
      int[] new_nidxs = new int[new_nnz];
      long[] new_sp = new long[new_nnz];
      long[] new_offsets = new long[nd];
      // Strides of the new box. With shape {2,3}, astart {0,1} and astop {2,3}, the extents are
      // {2,2} and the strides {2,1}. Position 5, at coordinates {1,2}, becomes (1-0)*2 + (2-1)*1 =
      // 3.
      new_offsets[nd-1] = 1;
      for (int i = 1; i < nd; ++i)
            new_offsets[nd-i-1] = new_offsets[nd-i] * astop_astart[nd-i];

      int c = 0;
      for (int i = 0; i < Nidxs.Length; ++i)
      {
        // Check inclusion / exlusion
        for (int j = 0; j < nd; ++j)   k[j] = (int) (Sp[i] / offsets[j] % Shape[j]);
        bool incl = true;
        for (int j = 0; j < nd; ++j)   incl = incl && astart[j] <= k[j] && k[j] < astop[j];
        if (incl)
        {
          long idx = 0;
          for (int j = 0; j < nd; ++j)   idx += (k[j] - astart[j]) * new_offsets[j];
          new_sp[c]=idx;
          new_nidxs[c] = Nidxs[i];
          ++c;
        }
      }
      return new ParameterImpl(Model,astop_astart,new_sp,new_nidxs);
    }//if
  }//slice

  /// <summary>
  /// Explicit Expression implementation that returns the Parameter slice as an Expression.
  /// </summary>
  Expression Expression.Slice(int[] firsta, int[] lasta)
  { return Slice(firsta,lasta);}

  public virtual Parameter Slice(int start, int stop)
  {
       if (Shape.Length != 1)
      throw new evnerel.fusion.DimensionError("Invalid index dimension");

    // Bounds are checked against Size, which for one dimension equals Shape[0].
    if (start < 0 || start >= stop || stop > this.Size)
      throw new evnerel.fusion.IndexError("Invalid index");

    if (Sp == null)
    {
      int[] nidxs = new int[stop - start];
      for (int i = start; i < stop; ++i)
        nidxs[i - start] = Nidxs[i];
      return new ParameterImpl(this.Model,new int[]{stop - start},null,nidxs);
    }
    else
    {
      int nnz = 0;
      for (int i = 0; i < Sp.Length; ++i)   if (start <= Sp[i] && Sp[i] < stop) ++nnz;
      int[] nidxs = new int[nnz];
      long[] sp = new long[nnz];
      int c = 0;
      for (int i = 0; i < Sp.Length; ++i)
      {
        if (start <= Sp[i] && Sp[i] < stop)
        {
          nidxs[c] = Nidxs[i];
          // Stored positions are shifted so that they start at zero in the slice.
          sp[c] = Sp[i] - start;
          ++c;
        }
      }
      return new ParameterImpl(this.Model,new int[]{stop - start},sp,nidxs);
    }
  }//slice

  Expression Expression.Slice(int first, int last)
  { return Slice(first,last);}

  public virtual Parameter Reshape(int[] dims)
  {
    if (evnerel.fusion.Set.Size(dims) != evnerel.fusion.Set.Size(Shape))
      throw new evnerel.fusion.DimensionError("Incompatible shape for resize");

    // Row-major linear positions do not depend on how the shape is split, so Sp and Nidxs carry
    // over unchanged.
    return new ParameterImpl(this.Model,dims,Sp,Nidxs);
  }//reshape

  public virtual Expression AsExpr()
  {
    return new ExprParameter(this);
  }//asExpr

  public virtual long GetSize()
  {
    return evnerel.fusion.Set.Size(Shape);
  }//getSize

  public virtual int GetNumNonzero()
  {
    return Nidxs.Length;
  }//getNumNonzero

  public virtual int GetND()
  {
    return Shape.Length;
  }//getND

  public virtual int[] GetShape()
  {
    return evnerel.fusion.Utils.Tools.Arraycopy(Shape);
  }//getShape

  public virtual int GetDim(int i)
  {
    return Shape[i];
  }//getDim

  public virtual void GetAllIndexes(int[] dst, int ofs)
  {
    for (int i = 0; i < Nidxs.Length; ++i)   dst[ofs+i] = Nidxs[i];
  }

  public virtual int GetIndex(int i)
  {
    return Nidxs[i];
  }

  public virtual double[] GetValue()
  {
    return Model.GetParameterValue(Nidxs);
  }

  public virtual void SetValue(double[,] values2)
  {
      // Only two-dimensional parameters are accepted, and the array must match the shape exactly.
      if (GetND() != 2 || values2.GetLength(0) != Shape[0] || values2.GetLength(1) != Shape[1])
        throw new evnerel.fusion.LengthError("Mismatching value shape");
          
    if (Sp == null)
    {
      double[] vs = new double[Shape[0]*Shape[1]];
      for (int i = 0; i < Shape[0]; ++i)
      {
      	for (int j = 0; j < Shape[1]; ++j)   vs[i * Shape[1] + j] = values2[i,j];
      }
      Model.SetParameterValue(Nidxs,vs);
    }
    else
    {
      double[] vs = new double[Sp.Length];
      // Each stored position is split into row Sp/Shape[1] and column Sp%Shape[1]; with Shape
      // {2,3}, position 4 reads values2[1,1].
      for (int i = 0; i < Sp.Length; ++i)   vs[i] = values2[(int) (Sp[i] / Shape[1]),(int) (Sp[i] % Shape[1])];
      Model.SetParameterValue(Nidxs,vs);
    }
  }//setValue
  
  public virtual void SetValue(double[] values)
  {
    if (Sp == null)
    {
      // A dense parameter takes one value per element, in row-major order.
      if (values.Length != Nidxs.Length)
        throw new evnerel.fusion.LengthError("Length of value array is incorrect");
      Model.SetParameterValue(Nidxs,values);
    }
    else
    {
      // A sparse parameter takes a full-size array and uses only the values at its stored
      // positions.
      if (values.Length != GetSize())
        throw new evnerel.fusion.LengthError("Length of value array is incorrect");
      double[] vs = new double[Nidxs.Length];
      for (int i = 0; i < Nidxs.Length; ++i)   vs[i] = values[(int) Sp[i]];
      Model.SetParameterValue(Nidxs,vs);
    }
  }//setValue

  public virtual void SetValue(double value)
  {
    double[] vs = new double[Size];
    for (int i = 0; i < (int) Size; ++i)   vs[i] = value;
    Model.SetParameterValue(Nidxs,vs);
  }//setValue

  public virtual Model GetModel()
  {
    return this.Model;
  }
}//class
}//namespace
