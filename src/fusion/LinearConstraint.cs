namespace evnerel.fusion {
  /// <summary>
  /// A constraint with a linear domain: free, bounded on one side or fixed.
  /// </summary>
  public class LinearConstraint : ModelConstraint {
    public LinearConstraint(Model model, string name, int conid, int[] shape, int[] nativeidxs)
      : base(model, name, conid, shape, nativeidxs) {
    }
  }
}
