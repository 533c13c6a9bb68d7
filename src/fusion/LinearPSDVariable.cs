namespace evnerel.fusion {
  /// <summary>
  /// A variable holding the lower-triangle entries of semidefinite matrices along axis conedim.
  /// Model passes their semidefinite element indices, which are stored encoded as -(e)-1. It
  /// cannot be removed, so its block id is kept as -(barvarid)-1.
  /// </summary>
  public class LinearPSDVariable : ModelVariable {
    public LinearPSDVariable(Model model, string name, int barvarid, int[] shape, int conedim, long[] nativeidxs)
      : base(model, name, -(barvarid + 1), shape, null, new long[nativeidxs.Length]) {
      for (int i = 0; i < nativeidxs.Length; ++i)
        Nidxs[i] = -(nativeidxs[i] + 1);
    }
  }
}
