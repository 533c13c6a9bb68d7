/*
 * Exception type holding only a message string, with no further state.
 */
namespace evnerel.fusion {
  public class ParameterError : System.Exception {
    public ParameterError(string msg) : base(msg) { }
  }
}
