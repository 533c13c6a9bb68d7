/*
 * Objective direction handed to Model.Objective: minimize or maximize the expression.
 */
namespace evnerel.fusion {
  public enum ObjectiveSense {
    Minimize, Maximize
  }
}
