using System;
using evnerel.fusion;

// A small linear model: maximize 3x + 2y + 4z subject to
//   x + y + 2z <= 4,  2x + z <= 5,  x + 3y >= 1,  0 <= x, y, z <= 3.
class Program
{
  static void Main()
  {
    using (Model M = new Model("example"))
    {
      Variable x = M.Variable("x", 3, Domain.InRange(0.0, 3.0));
      M.Constraint("c1", new ExprInner(x, new double[] { 1, 1, 2 }), Domain.LessThan(4.0));
      M.Constraint("c2", new ExprInner(x, new double[] { 2, 0, 1 }), Domain.LessThan(5.0));
      M.Constraint("c3", new ExprInner(x, new double[] { 1, 3, 0 }), Domain.GreaterThan(1.0));
      M.Objective("obj", ObjectiveSense.Maximize, new ExprInner(x, new double[] { 3, 2, 4 }));
      M.Solve();

      Console.WriteLine("Problem status: " + M.GetProblemStatus());
      Console.WriteLine("Primal solution status: " + M.GetPrimalSolutionStatus());
      Console.WriteLine("Objective: " + M.PrimalObjValue().ToString("F6"));
      double[] level = x.Level();
      Console.WriteLine("x = [" + string.Join(", ", Array.ConvertAll(level, v => v.ToString("F6"))) + "]");
    }
  }
}
