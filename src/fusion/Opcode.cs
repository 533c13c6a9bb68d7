namespace evnerel.fusion {
  /// <summary>
  /// Code atoms of parameterized expressions, numbered as Model.Evaluate_parameterized reads them.
  /// </summary>
  public enum Opcode {
    CONST = 2,
    MUL = 5
  }
}
