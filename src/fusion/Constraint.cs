namespace evnerel.fusion {
  /// <summary>
  /// A constraint of a model.
  /// </summary>
  public interface Constraint {
    double[] Level();
    double[] Dual();
    void Remove();
    void Update(Expression expr);
    void Update(Expression expr, Variable x);
    string GetName();
  }
}
