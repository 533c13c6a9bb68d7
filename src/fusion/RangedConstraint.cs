namespace evnerel.fusion {
  /// <summary>
  /// A constraint with lower and upper bounds; each bound has its own dual.
  /// </summary>
  public class RangedConstraint : ModelConstraint {
    public RangedConstraint(Model model, string name, int[] shape, int[] nativeidxs, int conid)
      : base(model, name, conid, shape, nativeidxs) {
    }

    public virtual double[] LowerDual() {
      double[] res = new double[Nidxs.Length];
      Model.GetConstraintDuals(true, Nidxs, res, 0);
      return res;
    }

    public virtual double[] UpperDual() {
      double[] res = new double[Nidxs.Length];
      Model.GetConstraintDuals(false, Nidxs, res, 0);
      return res;
    }
  }
}
