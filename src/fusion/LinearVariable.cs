namespace evnerel.fusion {
  /// <summary>
  /// A variable with a linear domain: free, bounded on one side or fixed.
  /// </summary>
  public class LinearVariable : ModelVariable {
    public LinearVariable(Model model, string name, long varid, int[] shape, long[] sparsity, int[] nativeidxs)
      : base(model, name, varid, shape, sparsity, ToLong(nativeidxs)) {
    }
  }
}
