namespace evnerel.fusion {
  /// <summary>
  /// A cone domain. Each cone runs along one axis of the shape; without an axis set that is the
  /// last one. Alpha is the parameter of the power cones.
  /// </summary>
  public class ConeDomain {
    public QConeKey Key;
    public double Alpha;
    public bool Int_flag;
    public int[] Shape;
    private int ConeAxis;
    private bool ConeAxisSet;

    public ConeDomain(QConeKey key, double alpha) {
      Key = key;
      Alpha = alpha;
    }

    public bool AxisIsSet() { return ConeAxisSet; }
    public int GetAxis() { return ConeAxis; }

    public ConeDomain WithShape(params int[] shape) {
      Shape = shape;
      if (!ConeAxisSet)
        ConeAxis = shape.Length - 1;
      return this;
    }
    public ConeDomain Axis(int a) { ConeAxis = a; ConeAxisSet = true; return this; }
    public ConeDomain Integral() { Int_flag = true; return this; }
  }
}
