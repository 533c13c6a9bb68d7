/*
 * An exception carrying a message; ExprPick and ExprSlice throw it for out-of-range indexes.
 */
namespace evnerel.fusion {
  public class IndexError : System.Exception {
    public IndexError(string msg) : base(msg) { }
  }
}
