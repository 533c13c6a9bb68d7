/*
 * Exception with a message only; a model throws it when a constraint name is reused.
 */
namespace evnerel.fusion {
  public class NameError : System.Exception {
    public NameError(string msg) : base(msg) { }
  }
}
