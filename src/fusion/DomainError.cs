/*
 * An exception that carries only the message given to its constructor.
 */
namespace evnerel.fusion {
  public class DomainError : System.Exception {
    public DomainError(string msg) : base(msg) { }
  }
}
