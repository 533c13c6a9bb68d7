/*
 * An exception that carries only the message given to its constructor.
 */
namespace evnerel.fusion {
  public class DeletionError : System.Exception {
    public DeletionError(string msg) : base(msg) { }
  }
}
