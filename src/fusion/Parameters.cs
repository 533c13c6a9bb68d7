namespace evnerel.fusion {
  /// <summary>
  /// Sets the solver parameters of a model's task by name. An unknown name, or a value of the
  /// wrong type for the parameter, is an error.
  /// </summary>
  public static class Parameters {
    public static void SetParameter(Model m, string name, double v) { m.Task_get().putnadouparam(name, v); }
    public static void SetParameter(Model m, string name, int v) { m.Task_get().putnaintparam(name, v); }
    public static void SetParameter(Model m, string name, string v) { m.Task_get().putnastrparam(name, v); }
  }
}
