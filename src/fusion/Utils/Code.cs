namespace evnerel.fusion.Utils {
  /// <summary>
  /// Opcodes written by the parameter products (ExprMulParam*), numbered as
  /// Model.Evaluate_parameterized reads them: CONST pushes the constant in cconst, VAR pushes the
  /// parameter value whose index is in cconst, ADD adds the two top values, MUL multiplies them.
  /// </summary>
  public static class Code {
    public const int VAR   = 1;
    public const int CONST = 2;
    public const int ADD   = 3;
    public const int MUL   = 5;
  }
}
