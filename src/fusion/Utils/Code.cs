namespace evnerel.fusion.Utils {
  /// <summary>
  /// Opcodes written by the parameter products (ExprMulParam*). The names follow their callers,
  /// the values the code numbering of Model.Evaluate_parameterized: PARAM pushes the constant in
  /// cconst (CONST), VAR references the parameter value with the index in cconst (PREF), DUP adds
  /// the two top values (ADD), MUL multiplies them.
  /// </summary>
  public static class Code {
    public const int VAR   = 1;
    public const int PARAM = 2;
    public const int DUP   = 3;
    public const int MUL   = 5;
  }
}
