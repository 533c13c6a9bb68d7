namespace evnerel.fusion {
  /// <summary>
  /// A constraint putting the slices of an expression along axes conedim1 and conedim2 in the
  /// semidefinite cone. It has one row per lower-triangle element of each matrix, and Level and
  /// Dual give one value per row.
  /// </summary>
  public class PSDConstraint : ModelConstraint {
    public PSDConstraint(Model model, string name, int conid, int[] shape, int conedim1, int conedim2, long[] slackidxs, int[] nativeidxs)
      : base(model, name, conid, shape, nativeidxs) {
    }
  }
}
