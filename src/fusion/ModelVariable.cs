namespace evnerel.fusion {
  /// <summary>
  /// A variable created by a Model. Nidxs holds one native index per stored element: above 0 a
  /// native scalar variable, below 0 the semidefinite element -(nidx)-1. Sparsity, when not null,
  /// holds the ascending row-major linear index of each stored element.
  /// </summary>
  public abstract class ModelVariable : BaseExpression, Variable {
    protected internal Model Model;
    protected internal string Name;
    protected internal long Varid;
    protected internal long[] Sparsity;
    protected internal long[] Nidxs;

    protected ModelVariable(Model model, string name, long varid, int[] shape, long[] sparsity, long[] nidxs) : base(shape) {
      Model = model;
      Name = name;
      Varid = varid;
      Sparsity = sparsity;
      Nidxs = nidxs;
    }

    protected static long[] ToLong(int[] a) {
      long[] res = new long[a.Length];
      for (int i = 0; i < a.Length; ++i) res[i] = a[i];
      return res;
    }

    /// <summary>
    /// A copy bound to m, with the same native indices. The arrays are shared, since neither copy
    /// changes them.
    /// </summary>
    public virtual ModelVariable Clone(Model m) {
      ModelVariable res = (ModelVariable)MemberwiseClone();
      res.Model = m;
      return res;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs) {
      new ExprFromVar(this).Eval(rs, ws, xs);
    }

    /// <summary>
    /// Appends the name of stored element index, as name[i,j].
    /// </summary>
    public virtual void ElementName(int index, evnerel.fusion.Utils.StringBuffer sb) {
      int[] shape = GetShape();
      long linidx = (Sparsity != null) ? Sparsity[index] : index;
      int[] idx = new int[shape.Length];
      for (int i = shape.Length - 1; i >= 0; --i) {
        idx[i] = (int)(linidx % shape[i]);
        linidx /= shape[i];
      }
      sb.A(Name);
      if (shape.Length > 0) {
        sb.A("[").A(idx[0]);
        for (int i = 1; i < idx.Length; ++i) sb.A(",").A(idx[i]);
        sb.A("]");
      }
    }

    /// <summary>
    /// Names the native scalar variables of a named variable in the task.
    /// </summary>
    public virtual void FlushNames() {
      if (Name.Length == 0) return;
      for (int i = 0; i < Nidxs.Length; ++i)
        if (Nidxs[i] > 0) {
          evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();
          ElementName(i, sb);
          Model.Varname((int)Nidxs[i], sb.ToString());
        }
    }

    public virtual int NumInst() { return Nidxs.Length; }

    public virtual void Inst(int offset, long[] nidxs) {
      System.Array.Copy(Nidxs, 0, nidxs, offset, Nidxs.Length);
    }

    public virtual void Inst(int spoffset, long[] sp, int nioffset, long[] nidxs) {
      for (int i = 0; i < Nidxs.Length; ++i)
        sp[spoffset + i] = (Sparsity != null) ? Sparsity[i] : i;
      System.Array.Copy(Nidxs, 0, nidxs, nioffset, Nidxs.Length);
    }

    public virtual double[] Level() {
      double[] res = new double[Nidxs.Length];
      Model.GetVariableValues(true, Nidxs, res, 0);
      return res;
    }

    public virtual double[] Dual() {
      double[] res = new double[Nidxs.Length];
      Model.GetVariableValues(false, Nidxs, res, 0);
      return res;
    }

    public virtual void SetLevel(double[] v) { Model.SetVariableValues(true, Nidxs, v); }
    public virtual void MakeInteger() { Model.Make_integer(Nidxs); }
    public virtual void MakeContinuous() { Model.Make_continuous(Nidxs); }
    public virtual void Remove() { Model.RemoveVariableBlock(Varid); }
    public virtual string GetName() { return Name; }
  }
}
