/*
 * Keeps three growable typed stacks (int, long, double) on which expressions are evaluated as
 * contiguous blocks, each ending in an int header that records its shape and sizes. Alloc_expr
 * reserves a block and pushes the header, Pop_expr walks the header back down and records where
 * each part starts, Peek_expr does the same but restores the stack tops, and Move_expr transfers
 * the top block to another stack. The base fields and the size fields therefore describe whichever
 * block was last allocated, popped or peeked.
 */
namespace evnerel{
namespace fusion
{

public class WorkStack
{
  public WorkStack()
  {
    // Each array starts with 256 slots; the Ensure methods grow them.
    I32 = new int[256];
    I64 = new long[256];
    F64 = new double[256];
    Pi32 = 0; Pi64 = 0; Pf64 = 0;
    Nd = 0; Nnz = 0; Nelem = 0;
    Hassp = false;
    Ncodeatom = 0;
    Ptr_base = 0; Shape_base = 0; Sp_base = 0; Nidxs_base = 0; Cof_base = 0;
    Cconst_base = 0; Code_base = 0; Codeptr_base = 0;
  }

  /// <summary>
  /// Copies a[b+first] up to a[b+last-1] into a new array, which is empty when last &lt;= first.
  /// </summary>
  private static T[] Slice<T>(T[] a, int b, int first, int last)
  {
    T[] r = new T[last > first ? last - first : 0];
    for (int k = first, j = 0; k < last; ++k, ++j)
      r[j] = a[b + k];
    return r;
  }

  /// <summary>
  /// Prints the block described by the current base fields; row r spans entries ptr[r] to
  /// ptr[r+1]-1 of nidx and cof.
  /// </summary>
  virtual public string FormatCurrent()
  {
    evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();

    sb.A("  nelem     = ").A(Nelem).A("\n")
                .A("  nnz       = ").A(Nnz).A("\n")
                .A("  hassp     = ").A(Hassp).A(" / ").A(Hassp).A("\n")
                .A("  shape     = ").A(Slice(I32, Shape_base, 0, Nd)).A("\n")
                .A("  ptr       = ").A(Slice(I32, Ptr_base, 0, Nelem + 1)).A("\n");
    if (Ncodeatom > 0)
      sb.A("  codeptr   = ").A(Slice(I32, Codeptr_base, 0, Nnz + 1)).A("\n");
    if (Hassp)
      sb.A("  sp        = ").A(Slice(I64, Sp_base, 0, Nelem)).A("\n");

    for (int r = 0; r < Nelem; ++r)
    {
      sb.A("  row[").A(r).A("]").A("\n")
                    .A("    nidx : ").A(Slice(I64, Nidxs_base, I32[Ptr_base + r], I32[Ptr_base + r + 1])).A("\n")
                    .A("    cof  : ").A(Slice(F64, Cof_base, I32[Ptr_base + r], I32[Ptr_base + r + 1])).A("\n");

      // Entry i's code atoms and constants run from codeptr[i] to codeptr[i+1]-1.
      if (Ncodeatom > 0)
        for (int i = I32[Ptr_base + r]; i < I32[Ptr_base + r + 1]; ++i)
          sb.A("      code[").A(I64[Nidxs_base + i]).A("] ").A(Slice(I32, Code_base, I32[Codeptr_base + i], I32[Codeptr_base + i + 1])).A(Slice(F64, Cconst_base, I32[Codeptr_base + i], I32[Codeptr_base + i + 1])).A("\n");
    }
    return sb.ToString();
  }

  /// <summary>
  /// Header offsets from the top of the int stack: nd at 0, dimensions at 1..nd, then nelem, nnz
  /// and the sparsity flag.
  /// </summary>
  virtual public bool Peek_hassp() { return !(this.Peeki32(3 + this.Peek_nd()) == 0); }
  virtual public int Peek_nnz() { return this.Peeki32(2 + this.Peek_nd()); }
  virtual public int Peek_nelem() { return this.Peeki32(1 + this.Peek_nd()); }
  virtual public int Peek_dim(int i) { return this.Peeki32(i + 1); }
  virtual public int Peek_nd() { return this.Peeki32(); }

  virtual public void Alloc_expr(int nd, int nelem, int nnz, bool hassp) { this.Alloc_expr(nd, nelem, nnz, hassp, 0); }
  /// <summary>
  /// Reserves coefficients and code constants on the double stack, indices and nelem sparsity
  /// entries on the long stack, and code, code pointers and nelem+1 row pointers on the int stack,
  /// then pushes the header ncodeatom, hassp, nnz, nelem, shape, nd. A dense (2,3) block with 6
  /// terms and no code takes 7+4+2+1 = 14 int slots.
  /// </summary>
  virtual public void Alloc_expr(int nd, int nelem, int nnz, bool hassp, int ncodeatom)
  {
    this.Cof_base = this.Allocf64(nnz);
    this.Cconst_base = this.Allocf64(ncodeatom);
    this.Nidxs_base = this.Alloci64(nnz);
    // -9999 marks a part that was not reserved.
    this.Sp_base = (hassp) ? this.Alloci64(nelem) : -9999;
    this.Code_base = this.Alloci32(ncodeatom);
    this.Codeptr_base = (ncodeatom > 0) ? this.Alloci32(nnz + 1) : -9999;
    this.Ptr_base = this.Alloci32(nelem + 1);
    this.Pushi32(ncodeatom);
    this.Pushi32((hassp) ? 1 : 0);
    this.Pushi32(nnz);
    this.Pushi32(nelem);

    this.Shape_base = this.Alloci32(nd);
    this.Pushi32(nd);

    this.Ncodeatom = ncodeatom;
    this.Nd = nd;
    this.Nelem = nelem;
    this.Nnz = nnz;
    this.Hassp = hassp;
  }

  /// <summary>
  /// Walks back over the top block in exact reverse of Alloc_expr; each Pop returns the new top,
  /// which is where that part starts.
  /// </summary>
  virtual public void Pop_expr()
  {
    this.Nd = this.Popi32();
    this.Shape_base = this.Popi32(Nd);
    this.Nelem = this.Popi32();
    this.Nnz = this.Popi32();
    this.Hassp = !(this.Popi32() == 0);
    this.Ncodeatom = this.Popi32();

    this.Ptr_base = this.Popi32(Nelem + 1);
    this.Codeptr_base = (Ncodeatom > 0) ? this.Popi32(Nnz + 1) : -9999;
    this.Code_base = this.Popi32(Ncodeatom);
    this.Sp_base = (Hassp) ? this.Popi64(Nelem) : -9999;
    this.Nidxs_base = this.Popi64(Nnz);
    this.Cconst_base = this.Popf64(Ncodeatom);
    this.Cof_base = this.Popf64(Nnz);
  }

  /// <summary>
  /// The block's extent is the distance between the stack tops before and after popping it; all
  /// three parts are copied in order, so the layout on to is unchanged and only to's stack tops
  /// move.
  /// </summary>
  virtual public void Move_expr(WorkStack to)
  {
    int i32base = Pi32, i64base = Pi64, f64base = Pf64;
    this.Pop_expr();

    int to_i32base = to.Alloci32(i32base - Pi32);
    int to_i64base = to.Alloci64(i64base - Pi64);
    int to_f64base = to.Allocf64(f64base - Pf64);

    evnerel.fusion.Utils.Tools.Arraycopy(this.I32, this.Pi32, to.I32, to_i32base, i32base - Pi32);
    evnerel.fusion.Utils.Tools.Arraycopy(this.I64, this.Pi64, to.I64, to_i64base, i64base - Pi64);
    evnerel.fusion.Utils.Tools.Arraycopy(this.F64, this.Pf64, to.F64, to_f64base, f64base - Pf64);
  }

  /// <summary>
  /// Fills the base fields for the top block, then restores the three tops so the block stays on
  /// the stack.
  /// </summary>
  virtual public void Peek_expr()
  {
    int i32base = Pi32, i64base = Pi64, f64base = Pf64;
    this.Pop_expr();
    this.Pi32 = i32base; this.Pi64 = i64base; this.Pf64 = f64base;
  }

  /// <summary>
  /// Works on the top block through its header: a dense block gets its flag set and an identity
  /// list 0..nelem-1 pushed on the long stack, which lands in the sp slot only when nothing was
  /// pushed there after the block's indices.
  /// </summary>
  virtual public void Ensure_sparsity()
  {
    // Offsets from the top: nd at 1, nelem at nd+2, the flag at nd+4.
    int nd = I32[Pi32 - 1];
    bool hassp = !(I32[Pi32 - nd - 4] == 0);
    int nelem = I32[Pi32 - nd - 2];
    if (!hassp)
    {
      I32[Pi32 - nd - 4] = 1;
      int ofs = this.Alloci64(nelem);
      for (int i = 0; i < nelem; ++i)
        I64[ofs + i] = i;
    }
  }

  /// <summary>
  /// Resets only the tops; contents and capacity are kept.
  /// </summary>
  virtual public void Clear() { this.Pi32 = 0; this.Pi64 = 0; this.Pf64 = 0; }
  virtual public int Allocf64(int n) { this.Ensuref64(n); int loc = this.Pf64; this.Pf64 += n; return loc; }
  virtual public int Alloci64(int n) { this.Ensurei64(n); int loc = this.Pi64; this.Pi64 += n; return loc; }
  /// <summary>
  /// Unlike the other Alloc methods, a count of zero or less returns 0 without moving the top.
  /// </summary>
  virtual public int Alloci32(int n) { if (n > 0) { this.Ensurei32(n); int loc = this.Pi32; this.Pi32 += n; return loc; } return 0; }

  virtual public void Pushf64(double v) { this.Ensuref64(1); this.F64[Pf64] = v; ++this.Pf64; }
  virtual public void Pushi64(long v) { this.Ensurei64(1); this.I64[Pi64] = v; ++this.Pi64; }
  virtual public void Pushi32(int v) { this.Ensurei32(1); this.I32[Pi32] = v; ++this.Pi32; }

  /// <summary>
  /// Doubles the length, or adds n when n is at least the length or the array is very large,
  /// copying only the live part [0, Pf64). Doubling suffices since Pf64 &lt;= length and n &lt;
  /// length: 256 slots at top 250 asking for 10 become 512.
  /// </summary>
  virtual public void Ensuref64(int n)
  {
    if (Pf64 + n > F64.Length)
    {
      int newlen = (n < F64.Length && F64.Length < 0x3FFFFFFF) ? 2 * F64.Length : F64.Length + n;
      double[] tmp = new double[newlen];
      evnerel.fusion.Utils.Tools.Arraycopy(this.F64, 0, tmp, 0, Pf64);
      this.F64 = tmp;
    }
  }

  virtual public void Ensurei64(int n)
  {
    if (Pi64 + n > I64.Length)
    {
      int newlen = I64.Length + ((n < I64.Length && I64.Length < 0x3FFFFFFF) ? I64.Length : n);
      long[] tmp = new long[newlen];
      evnerel.fusion.Utils.Tools.Arraycopy(this.I64, 0, tmp, 0, Pi64);
      this.I64 = tmp;
    }
  }

  virtual public void Ensurei32(int n)
  {
    if (Pi32 + n > I32.Length)
    {
      int newlen = (n < I32.Length && I32.Length < 0x3FFFFFFF) ? 2 * I32.Length : I32.Length + n;
      int[] tmp = new int[newlen];
      evnerel.fusion.Utils.Tools.Arraycopy(this.I32, 0, tmp, 0, Pi32);
      this.I32 = tmp;
    }
  }

  /// <summary>
  /// These return the new top, which is the start of the n values removed; the values stay in the
  /// array until overwritten.
  /// </summary>
  virtual public int Popf64(int n) { this.Pf64 -= n; if (Pf64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); return this.Pf64; }
  virtual public int Popi64(int n) { this.Pi64 -= n; if (Pi64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); return this.Pi64; }
  virtual public int Popi32(int n) { this.Pi32 -= n; if (Pi32 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); return this.Pi32; }

  virtual public void Popf64(int n, double[] r, int ofs) { this.Pf64 -= n; if (Pf64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); evnerel.fusion.Utils.Tools.Arraycopy(this.F64, this.Pf64, r, ofs, n); }
  virtual public void Popi64(int n, long[] r, int ofs) { this.Pi64 -= n; if (Pi64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); evnerel.fusion.Utils.Tools.Arraycopy(this.I64, this.Pi64, r, ofs, n); }
  virtual public void Popi32(int n, int[] r, int ofs) { this.Pi32 -= n; if (Pi32 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); evnerel.fusion.Utils.Tools.Arraycopy(this.I32, this.Pi32, r, ofs, n); }

  virtual public double Popf64() { --this.Pf64; if (Pf64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); return this.F64[Pf64]; }
  virtual public long Popi64() { if (Pi64 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); --this.Pi64; return this.I64[Pi64]; }
  virtual public int Popi32() { --this.Pi32; if (Pi32 < 0) throw new evnerel.fusion.UnexpectedError("Internal: stack underflow"); return this.I32[Pi32]; }

  virtual public double Peekf64() { return this.F64[Pf64 - 1]; }
  virtual public long Peeki64() { return this.I64[Pi64 - 1]; }
  virtual public int Peeki32() { return this.I32[Pi32 - 1]; }

  /// <summary>
  /// Index i counts down from the top, so i = 0 matches the Peek without an argument.
  /// </summary>
  virtual public double Peekf64(int i) { return this.F64[Pf64 - i - 1]; }
  virtual public long Peeki64(int i) { return this.I64[Pi64 - i - 1]; }
  virtual public int Peeki32(int i) { return this.I32[Pi32 - i - 1]; }

  /// <summary>
  /// Start of each part of the block last allocated, popped or peeked; Sp_base and Codeptr_base
  /// hold -9999 when absent.
  /// </summary>
  public int Code_base;
  public int Cconst_base;
  public int Codeptr_base;
  public int Cof_base;
  public int Nidxs_base;
  public int Sp_base;
  public int Shape_base;
  public int Ptr_base;
  public bool Hassp;
  public int Ncodeatom;
  public int Nelem;
  public int Nnz;
  public int Nd;
  /// <summary>
  /// Next free slot of each array, which equals the number of live values.
  /// </summary>
  public int Pf64;
  public int Pi64;
  public int Pi32;
  public double[] F64;
  public long[] I64;
  public int[] I32;
}
}
}
