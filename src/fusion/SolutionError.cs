/*
 * Exception type whose only content is the message passed in.
 */
namespace evnerel.fusion {
  public class SolutionError : System.Exception {
    public SolutionError(string msg) : base(msg) { }
  }
}
