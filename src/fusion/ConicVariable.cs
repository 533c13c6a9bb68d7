namespace evnerel.fusion {
  /// <summary>
  /// A variable whose elements lie in cones along one axis.
  /// </summary>
  public class ConicVariable : ModelVariable {
    public ConicVariable(Model model, string name, int varid, int[] shape, int[] nativeidxs)
      : base(model, name, varid, shape, null, ToLong(nativeidxs)) {
    }
  }
}
