namespace evnerel.fusion {
  /// <summary>
  /// The semidefinite cone over two axes of equal size, Conedim1 and Conedim2. Without axes set
  /// they are the last two of the shape, or 0 and 1 while the domain has no shape.
  /// </summary>
  public class PSDDomain {
    public PSDKey Key;
    public bool AxisIsSet;
    public int Conedim1;
    public int Conedim2;
    public int[] Shape;

    public PSDDomain(PSDKey key) {
      Key = key;
      Conedim1 = 0;
      Conedim2 = 1;
    }

    public PSDDomain WithShape(params int[] shape) {
      Shape = shape;
      if (!AxisIsSet) {
        Conedim1 = shape.Length - 2;
        Conedim2 = shape.Length - 1;
      }
      return this;
    }
    public PSDDomain Axes(int conedim1, int conedim2) {
      Conedim1 = conedim1;
      Conedim2 = conedim2;
      AxisIsSet = true;
      return this;
    }
  }
}
