namespace evnerel.fusion {
  /// <summary>
  /// A constraint putting an expression in cones: each row natcon[i] fixes the expression minus
  /// the free slack variable nativeidxs[i] to zero, and the slacks form the cones of dom.
  /// </summary>
  public class ConicConstraint : ModelConstraint {
    public ConicConstraint(Model model, string name, ConeDomain dom, int[] shape, int conid, int[] natcon, int[] nativeidxs)
      : base(model, name, conid, shape, natcon) {
    }
  }
}
