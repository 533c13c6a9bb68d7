namespace evnerel.fusion {
  /// <summary>
  /// A constraint created by a Model. Nidxs holds its native rows; Conid is its block id.
  /// </summary>
  public abstract class ModelConstraint : Constraint {
    protected internal Model Model;
    protected internal string Name;
    protected internal int Conid;
    protected internal int[] Shape;
    protected internal int[] Nidxs;

    protected ModelConstraint(Model model, string name, int conid, int[] shape, int[] nidxs) {
      Model = model;
      Name = name;
      Conid = conid;
      Shape = shape;
      Nidxs = nidxs;
    }

    /// <summary>
    /// A copy bound to m, with the same native rows.
    /// </summary>
    public virtual ModelConstraint Clone(Model m) {
      ModelConstraint res = (ModelConstraint)MemberwiseClone();
      res.Model = m;
      return res;
    }

    /// <summary>
    /// Names the rows of a named constraint in the task with the format name[%0,%1,...], where %d
    /// is the row's index in dimension d of the shape. Rows that do not follow the shape (the
    /// triangle of a semidefinite constraint) are numbered along one dimension.
    /// </summary>
    public virtual void FlushNames() {
      if (Name.Length == 0) return;
      int[] shape = (Set.Size(Shape) == Nidxs.Length) ? Shape : new int[] { Nidxs.Length };
      evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer().A(Name);
      if (shape.Length > 0) {
        sb.A("[%0");
        for (int i = 1; i < shape.Length; ++i) sb.A(",%").A(i);
        sb.A("]");
      }
      Model.Connames(Nidxs, sb.ToString(), shape, null);
    }

    public virtual double[] Level() {
      double[] res = new double[Nidxs.Length];
      Model.GetConstraintValues(true, Nidxs, res, 0);
      return res;
    }

    public virtual double[] Dual() {
      double[] res = new double[Nidxs.Length];
      Model.GetConstraintValues(false, Nidxs, res, 0);
      return res;
    }

    public virtual void Remove() { Model.RemoveConstraintBlock(Conid); }

    public virtual void Update(Expression expr) { Model.Update(Nidxs, expr); }

    public virtual void Update(Expression expr, Variable x) {
      long[] xidxs = new long[x.NumInst()];
      x.Inst(0, xidxs);
      int[] varidxs = new int[xidxs.Length];
      for (int i = 0; i < xidxs.Length; ++i) varidxs[i] = (int)xidxs[i];
      Model.Update(Nidxs, expr, varidxs);
    }

    public virtual string GetName() { return Name; }
  }
}
