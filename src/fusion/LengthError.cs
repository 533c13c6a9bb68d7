/*
 * An exception that carries only the message given to its constructor.
 */
namespace evnerel.fusion {
  public class LengthError : System.Exception {
    public LengthError(string msg) : base(msg) { }
  }
}
