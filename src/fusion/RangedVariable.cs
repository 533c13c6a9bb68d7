namespace evnerel.fusion {
  /// <summary>
  /// A variable with lower and upper bounds; each bound has its own dual.
  /// </summary>
  public class RangedVariable : ModelVariable {
    public RangedVariable(Model model, string name, long varid, int[] shape, long[] sparsity, int[] nativeidxs)
      : base(model, name, varid, shape, sparsity, ToLong(nativeidxs)) {
    }

    public virtual double[] LowerDual() {
      double[] res = new double[Nidxs.Length];
      Model.GetVariableDuals(true, Nidxs, res, 0);
      return res;
    }

    public virtual double[] UpperDual() {
      double[] res = new double[Nidxs.Length];
      Model.GetVariableDuals(false, Nidxs, res, 0);
      return res;
    }
  }
}
