/*
 * Exception type with a message only, adding no fields of its own.
 */
namespace evnerel.fusion {
  public class UnexpectedError : System.Exception {
    public UnexpectedError(string msg) : base(msg) { }
  }
}
