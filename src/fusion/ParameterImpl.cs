using System;

namespace evnerel.fusion
{

/// <summary>
/// A parameter holds Nidxs, one model parameter index per stored entry, and Shape. When Sp is null
/// every element is stored in row-major order; otherwise Sp holds the row-major linear index of
/// each stored entry, kept ascending and parallel to Nidxs.
/// </summary>
public class ParameterImpl : Parameter, Expression
{
  private long Size;
  private int[] Nidxs;
  private long[] Sp;
  private int[] Shape;
  private Model Model;

  /// <summary>
  /// Shares the Shape, Sp and Nidxs arrays with the other instance instead of copying them, so
  /// neither instance may change them in place.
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
  /// Shape and Nidxs are copied here but sp is kept by reference, so the caller must not reuse that
  /// array afterwards.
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
      {
      int _0 = 0;
      int _1 = indexes.Length;
      for (; _0 < _1; ++_0)
      {
         if (indexes[_0] < 0 || indexes[_0] >= Shape[_0])
        throw new evnerel.fusion.IndexError("Index out of bounds");
      }}

    if (Sp == null)
    {
      // Fully dense tensor
      int nd = indexes.Length;
      // Row-major linear index built in Horner form from the first axis on. With shape {2,3} and
      // indexes {1,2} it gives offset 1*3+2 = 5.
      long offset = indexes[0];
      {
      int _2 = 1;
      int _3 = nd;
      for (; _2 < _3; ++_2)   offset = offset * Shape[_2] + indexes[_2];
      }
      // A single element comes back as a zero-dimensional dense parameter that holds the one
      // parameter index.
      return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[(int)offset]});
    }//if
    else
    {
      // Sparse tensor: Requested index may be in Sp
      int nd = indexes.Length;
      long offset = indexes[0];
      {
      int _4 = 1;
      int _5 = nd;
      for (; _4 < _5; ++_4)   offset = offset * Shape[_4] + indexes[_4];
      }
      int j = 0;
      // Linear search over Sp, which relies on Sp being ascending. It stops at the first entry not
      // below the offset.
      for (; j < Sp.Length && Sp[j] < offset; ++j)
      {
      }
      if (j < Sp.Length && Sp[j] == offset)
      {
        return new ParameterImpl(Model,new int[]{},null,new int[]{Nidxs[j]});
      }
      else
      {
        // A position that is not stored comes back as an empty sparse scalar with no entries, not
        // as an error.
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
      // For one dimension the element index is also its linear index, so it is compared straight
      // against Sp.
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
  /// Writes this parameter as an expression with one row and one code atom per stored entry. The
  /// linear coefficients are zero, and each atom carries the parameter index as its constant.
  /// </summary>
  public virtual void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
  {
    int nd = Shape.Length;
    int nnz = Nidxs.Length;
    bool hassp = Sp != null;
    // The buffers are sized for nnz rows, nnz nonzeros and nnz code atoms, with Sp included when
    // this parameter is sparse.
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
    {
    int _6 = 0;
    int _7 = nd;
    for (; _6 < _7; ++_6)   i32[shape_base+_6] = Shape[_6];}
    {
    int _8 = 0;
    int _9 = nnz;
    for (; _8 < _9; ++_8)   i64[nidxs_base+_8] = 0;}
    {
    int _10 = 0;
    int _11 = nnz;
    for (; _10 < _11; ++_10) f64[cof_base+_10] = 0.0;}
    {
    int _12 = 0;
    int _13 = nnz+1;
    // Each row holds exactly one nonzero, so ptr becomes 0,1,...,nnz. This overwrites the ptr[0]
    // written above.
    for (; _12 < _13; ++_12) i32[ptr_base+_12] = _12;}
    // codeptr is written only when there are atoms, because with nnz = 0 the allocation holds no
    // code atoms.
    if (nnz > 0)
    {
      {
      int _14 = 0;
      int _15 = nnz+1;
      for (; _14 < _15; ++_14) i32[codeptr_base+_14] = _14;}
    }

    if (hassp)
    {
      {
      int _16 = 0;
      int _17 = nnz;
      for (; _16 < _17; ++_16) i64[sp_base+_16] = Sp[_16];}
    }

    {
    int _18 = 0;
    int _19 = nnz;
    for (; _18 < _19; ++_18)
    {
      // VAR together with a constant stands for a reference to a parameter. The index is stored
      // as a double, which keeps its exact value for any int.
      i32[code_base+_18] = Utils.Code.VAR;
      f64[cconst_base+_18] =  (double) Nidxs[_18];
    }}
  }//Eval

  /// <summary>
  /// dest must have room from offset for GetNumNonzero() entries. A dense parameter reports 0..n-1.
  /// </summary>
  public virtual void GetSp(long[] dest, int offset)
  {
    if (Sp != null)
    {
      {
      int _20 = 0;
      int _21 = Sp.Length;
      for (; _20 < _21; ++_20)   dest[_20+offset] = Sp[_20];}
      return;
    }

    {
    int _22 = 0;
    int _23 = Nidxs.Length;
    for (; _22 < _23; ++_22)   dest[_22+offset] = _22;}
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
    {
    int _24 = 0;
    int _25 = nd;
    for (; _24 < _25; ++_24)
    {
      // Each axis needs 0 <= start < stop <= dim, so a slice is never empty.
      if (astart[_24] < 0 || astart[_24] >= astop[_24] || astop[_24] > this.Shape[_24])
        throw new evnerel.fusion.IndexError("Invalid index");
    }}

    // Calculate offsets
    long[] offsets = new long[nd];
    // Row-major strides. For shape {2,3,4} the strides are {12,4,1}.
    offsets[nd-1] = 1;
    {
    int _26 = 1;
    int _27 = nd;
    for (; _26<_27; ++_26)
          offsets[nd-_26-1] = offsets[nd-_26] * (long) Shape[nd-_26];
    }
    // Calculate coordinates
    int[] k = new int[nd];
    int[] astop_astart = new int[nd];
    for (int i = 0; i < nd; ++i)
      astop_astart[i] = astop[i] - astart[i];

    // Count nonzeros
    if (Sp == null)
    {
      int new_nnz = 1;
      {
      int _32 = 0;
      int _33 = nd;
      for (; _32 < _33; ++_32)   new_nnz *= astop_astart[_32];
      }
      int[] new_nidxs = new int[new_nnz];
      int c = 0;
      {
      int _34 = 0;
      int _35 = Nidxs.Length;
      for (; _34 < _35; ++_34)
      {
        // Check inclusion / exclusion
        {
        int _36 = 0;
        int _37 = nd;
        // Recovers the coordinates of entry _34 from its linear position. For shape {2,3,4} and
        // position 17 this gives 17/12%2 = 1, 17/4%3 = 1, 17%4 = 1.
        for (; _36 < _37; ++_36)   k[_36] = (int) ((long) _34 / offsets[_36] % (long) Shape[_36]);
        }
        bool incl = true;
        {
        int _38 = 0;
        int _39 = nd;
        for (; _38 < _39; ++_38)   incl = incl && astart[_38] <= k[_38] && k[_38] < astop[_38];
        }
        if (incl)
        {
          new_nidxs[c] = Nidxs[_34];
          ++c;
        }
      }}
      // new_nidxs was sized as the product of the slice extents, and every stored entry inside the
      // box fills one slot in row-major order.
      return new ParameterImpl(Model,astop_astart,null,new_nidxs);
    }
    else
    {
      // The first pass only counts the entries that fall inside, so that the result arrays can be
      // sized exactly.
      int new_nnz = 0;
      {
      int _40 = 0;
      int _41 = Nidxs.Length;
      for (; _40 < _41; ++_40)
      {
        // Check inclusion / exlusion
        {
        int _42 = 0;
        int _43 = nd;
        for (; _42 < _43; ++_42)   k[_42] = (int) ((long) Sp[_40] / offsets[_42] % (long) Shape[_42]);
        }
        bool incl = true;
        {
        int _44 = 0;
        int _45 = nd;
        for (; _44 < _45; ++_44)   incl = incl && astart[_44] <= k[_44] && k[_44] < astop[_44];
        }
        if (incl)
          ++new_nnz;
      }}
      int[] new_nidxs = new int[new_nnz];
      long[] new_sp = new long[new_nnz];
      long[] new_offsets = new long[nd];
      // The strides of the sliced shape, used to turn the shifted coordinates back into a linear
      // index of the result.
      new_offsets[nd-1] = 1;
      {
      int _46 = 1;
      int _47 = nd;
      for (; _46<_47; ++_46)
            new_offsets[nd-_46-1] = new_offsets[nd-_46] * (long) astop_astart[nd-_46];
      }

      int c = 0;
      {
      int _48 = 0;
      int _49 = Nidxs.Length;
      for (; _48 < _49; ++_48)
      {
        // Check inclusion / exlusion
        {
        int _50 = 0;
        int _51 = nd;
        for (; _50 < _51; ++_50)   k[_50] = (int) (Sp[_48] / offsets[_50] % (long) Shape[_50]);
        }
        bool incl = true;
        {
        int _52 = 0;
        int _53 = nd;
        for (; _52 < _53; ++_52)   incl = incl && astart[_52] <= k[_52] && k[_52] < astop[_52];
        }
        if (incl)
        {
          long idx = 0;
          {
          int _54 = 0;
          int _55 = nd;
          // An ascending Sp stays ascending after the shift, because the box keeps the row-major
          // order.
          for (; _54 < _55; ++_54)   idx += (k[_54] - astart[_54]) * new_offsets[_54];
          }
          new_sp[c]=idx;
          new_nidxs[c] = Nidxs[_48];
          ++c;
        }
      }}
      return new ParameterImpl(Model,astop_astart,new_sp,new_nidxs);
    }//if
  }//slice

  Expression Expression.Slice(int[] firsta, int[] lasta)
  { return Slice(firsta,lasta);}

  public virtual Parameter Slice(int start, int stop)
  {
       if (Shape.Length != 1)
      throw new evnerel.fusion.DimensionError("Invalid index dimension");

    // For one dimension Size equals Shape[0]. Start must lie below stop, so an empty range is
    // rejected.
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
      {
      int _64 = 0;
      int _65 = Sp.Length;
      for (; _64 < _65; ++_64)   if (start <= Sp[_64] && Sp[_64] < stop) ++nnz;}
      int[] nidxs = new int[nnz];
      long[] sp = new long[nnz];
      int c = 0;
      {
      int _66 = 0;
      int _67 = Sp.Length;
      for (; _66 < _67; ++_66)
      {
        if (start <= Sp[_66] && Sp[_66] < stop)
        {
          nidxs[c] = Nidxs[_66];
          // Entries are shifted so that the result starts at zero.
          sp[c] =  (long) Sp[_66] - start;
          ++c;
        }
      }}
      return new ParameterImpl(this.Model,new int[]{stop - start},sp,nidxs);
    }
  }//slice

  Expression Expression.Slice(int first, int last)
  { return Slice(first,last);}

  public virtual Parameter Reshape(int[] dims)
  {
    // Only the total element count has to match. Sp and Nidxs are shared unchanged because
    // row-major linear indexes keep their meaning across a reshape.
    if (evnerel.fusion.Set.Size(dims) != evnerel.fusion.Set.Size(Shape))
      throw new evnerel.fusion.DimensionError("Incompatible shape for resize");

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
    {
    int _68 = 0;
    int _69 = Nidxs.Length;
    for (; _68 < _69; ++_68)   dst[ofs+_68] = Nidxs[_68];}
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
      if (GetND() != 2 || values2.GetLength(0) != Shape[0] || values2.GetLength(1) != Shape[1])
        throw new evnerel.fusion.LengthError("Mismatching value shape");
          
    if (Sp == null)
    {
      // Flattens values2 in row-major order, which matches the dense storage layout.
      double[] vs = new double[Shape[0]*Shape[1]];
      {
      int _70 = 0;
      int _71 = Shape[0];
      for (; _70 < _71; ++_70)
      {
      	{
      	int _72 = 0;
      	int _73 = Shape[1];
      	for (; _72 < _73; ++_72)   vs[_70 * Shape[1] + _72] = values2[_70,_72];
      	}
      }}
      Model.SetParameterValue(Nidxs,vs);
    }
    else
    {
      // Only the stored positions are read from values2. Row and column come from the linear index
      // and Shape[1].
      double[] vs = new double[Sp.Length];
      {
      int _74 = 0;
      int _75 = Sp.Length;
      for (; _74 < _75; ++_74)   vs[_74] = values2[(int) (Sp[_74] / Shape[1]),(int) (Sp[_74] % Shape[1])];}
      Model.SetParameterValue(Nidxs,vs);
    }
  }//setValue
  
  public virtual void SetValue(double[] values)
  {
    if (Sp == null)
    {
      // A dense parameter takes exactly one value per element. A sparse one takes a full-size
      // array instead and reads only the stored positions from it.
      if (values.Length != Nidxs.Length)
        throw new evnerel.fusion.LengthError("Length of value array is incorrect");
      Model.SetParameterValue(Nidxs,values);
    }
    else
    {
      if (values.Length != GetSize())
        throw new evnerel.fusion.LengthError("Length of value array is incorrect");
      double[] vs = new double[Nidxs.Length];
      {
      int _76 = 0;
      int _77 = Nidxs.Length;
      for (; _76 < _77; ++_76)   vs[_76] = values[(int) Sp[_76]];}
      Model.SetParameterValue(Nidxs,vs);
    }
  }//setValue

  public virtual void SetValue(double value)
  {
    // The array is sized by the full Size, not by the stored count. For a sparse parameter it is
    // therefore longer than Nidxs.
    double[] vs = new double[Size];
    {
    int _78 = 0;
    int _79 = (int) Size;
    for (; _78 < _79; ++_78)   vs[_78] = value;}
    Model.SetParameterValue(Nidxs,vs);
  }//setValue

  public virtual Model GetModel()
  {
    return this.Model;
  }
}//class
}//namespace
