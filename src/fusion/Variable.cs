namespace evnerel.fusion {
  /// <summary>
  /// A variable of a model, usable wherever an expression is.
  /// </summary>
  public interface Variable : Expression {
    int NumInst();
    void Inst(int offset, long[] nidxs);
    void Inst(int spoffset, long[] sp, int nioffset, long[] nidxs);
    double[] Level();
    double[] Dual();
    void SetLevel(double[] v);
    void MakeInteger();
    void MakeContinuous();
    void Remove();
    string GetName();
  }
}
