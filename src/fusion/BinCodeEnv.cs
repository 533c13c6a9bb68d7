namespace evnerel.fusion {
  /// <summary>
  /// Code atoms as ExprOptimizeCode names them; the same numbers as Opcode and Utils.Code.
  /// </summary>
  public static class BinCodeEnv {
    public const int NOP   = 0;
    public const int VAR   = 1;  // parameter reference, index in cconst
    public const int CONST = 2;  // constant, value in cconst
    public const int ADD   = 3;
    public const int NEG   = 4;
    public const int MUL   = 5;
    public const int INV   = 6;
    public const int SUM   = 8;  // sum of the top values, count in cconst
  }
}
