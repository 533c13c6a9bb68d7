namespace evnerel.fusion {
  /// <summary>
  /// A constraint putting the lower-triangle entries along axis conedim of an expression in the
  /// semidefinite cone. Its rows bind the entries to elements of new semidefinite variables.
  /// </summary>
  public class LinearPSDConstraint : ModelConstraint {
    public LinearPSDConstraint(Model model, string name, int conid, int[] shape, int conedim, int[] nativeidxs, long[] slackidxs)
      : base(model, name, conid, shape, nativeidxs) {
    }
  }
}
