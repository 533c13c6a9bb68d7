/*
 * Exception type that stores nothing beyond its message text.
 */
namespace evnerel.fusion {
  public class UnimplementedError : System.Exception {
    public UnimplementedError(string msg) : base(msg) { }
  }
}
