/*
 * Exception type built from a message, with no other data.
 */
namespace evnerel.fusion {
  public class UpdateError : System.Exception {
    public UpdateError(string msg) : base(msg) { }
  }
}
