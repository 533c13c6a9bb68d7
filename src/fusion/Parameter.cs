namespace evnerel.fusion {
  /// <summary>
  /// A parameter of a model: an expression whose values are set by the user between solves.
  /// Implemented by ParameterImpl.
  /// </summary>
  public interface Parameter : Expression {
    Parameter Clone(Model m);
    void GetAllIndexes(int[] dst, int ofs);
    int GetIndex(int i);
    Model GetModel();
    int GetNumNonzero();
    void GetSp(long[] dest, int offset);
    bool IsSparse();
    new Parameter Slice(int[] astart, int[] astop);
    new Parameter Slice(int start, int stop);
    double[] GetValue();
    void SetValue(double[,] values2);
    void SetValue(double[] values);
    void SetValue(double value);
  }
}
