/*
 * An exception carrying a message; ExprPick and ExprSlice throw it for mismatched index
 * dimensions.
 */
namespace evnerel.fusion {
  public class DimensionError : System.Exception {
    public DimensionError(string msg) : base(msg) { }
  }
}
