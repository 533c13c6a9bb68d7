namespace evnerel.fusion {
  /// <summary>
  /// The semidefinite cone given by the n(n+1)/2 lower-triangle entries of each matrix, laid out
  /// along the axis Conedim; without an axis set that is the last axis of the shape.
  /// </summary>
  public class LinPSDDomain {
    public int Conedim;
    public int[] Shape;
    private bool ConedimSet;

    public LinPSDDomain WithShape(params int[] shape) {
      Shape = shape;
      if (!ConedimSet)
        Conedim = shape.Length - 1;
      return this;
    }
    public LinPSDDomain Axis(int conedim) { Conedim = conedim; ConedimSet = true; return this; }
  }
}
