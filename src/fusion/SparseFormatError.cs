/*
 * Exception type that carries just the message given to it.
 */
namespace evnerel.fusion {
  public class SparseFormatError : System.Exception {
    public SparseFormatError(string msg) : base(msg) { }
  }
}
