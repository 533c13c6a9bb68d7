using System;
using evnerel.fusion;
using Xunit;

namespace evnerel.Tests
{
    // Conic and semidefinite models through the modelling API (jobs F6, F7).
    public class ConicModelTests
    {
        static readonly double e = Math.E;

        static Expression C(double c) { return Expr.ConstTerm(c); }
        static Expression Vec(params Expression[] es) { return new ExprStack(es, 0); }
        static Expression Entry(Expression x, long i) { return new ExprInner(x, new long[] { i }, new double[] { 1 }); }

        static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.True(Math.Abs(expected[i] - actual[i]) < 1e-5, "element " + i + ": expected " + expected[i] + ", got " + actual[i]);
        }

        static ConeDomain[] SixCones()
        {
            return new[] { Domain.InQCone(), Domain.InRotatedQCone(), Domain.InPExpCone(),
                           Domain.InDExpCone(), Domain.InPPowCone(0.25), Domain.InDPowCone(0.25) };
        }

        // Cone k holds (t, tail[k]) with t minimal: 5 = ||(3,4)||, 2*2*1 = 2^2, e = 1*exp(1/1),
        // e^-2 = 1*exp(1/-1 - 1), 16^0.25 * 1^0.75 = 2, (4/0.25)^0.25 * (0.75/0.75)^0.75 = 2.
        static readonly double[][] Tail = { new double[] { 3, 4 }, new double[] { 1, 2 }, new double[] { 1, 1 },
                                            new double[] { 1, -1 }, new double[] { 1, 2 }, new double[] { 0.75, 2 } };
        static readonly double[] Head = { 5, 2, e, Math.Exp(-2), 16, 4 };

        [Fact]
        public void F6_VariablesInTheSixCones()
        {
            using (Model M = new Model("f6v"))
            {
                ConeDomain[] dom = SixCones();
                Variable[] x = new Variable[6];
                Expression[] heads = new Expression[6];
                for (int k = 0; k < 6; ++k)
                {
                    x[k] = M.Variable(3, dom[k]);
                    M.Constraint(new ExprSlice(x[k], new[] { 1 }, new[] { 3 }), Domain.EqualsTo(Tail[k]));
                    heads[k] = Entry(x[k], 0);
                }
                M.Objective(ObjectiveSense.Minimize, new ExprWSum(heads, new double[] { 1, 1, 1, 1, 1, 1 }));
                M.Solve();
                Assert.Equal(SolutionStatus.Optimal, M.GetPrimalSolutionStatus());
                for (int k = 0; k < 6; ++k)
                    Near(new[] { Head[k], Tail[k][0], Tail[k][1] }, x[k].Level());
                Assert.Equal(27 + e + Math.Exp(-2), M.PrimalObjValue(), 5);
            }
            // Axis(0) on a shapeless domain: the cones are the columns (t0, 3, 4) and (t1, 1, 1).
            using (Model M = new Model("f6a"))
            {
                Variable v = M.Variable("v", new int[] { 3, 2 }, Domain.InQCone().Axis(0));
                M.Constraint(new ExprSlice(v, new[] { 1, 0 }, new[] { 3, 2 }), Domain.EqualsTo(new double[] { 3, 1, 4, 1 }));
                M.Objective(ObjectiveSense.Minimize, new ExprInner(v, new long[] { 0, 1 }, new double[] { 1, 1 }));
                M.Solve();
                Assert.Equal(5 + Math.Sqrt(2), M.PrimalObjValue(), 5);
            }
        }

        [Fact]
        public void F6_ConstraintsInTheSixConesWithDuals()
        {
            // min sum t_k s.t. (t_k, a_k, b_k) in cone k. The dual d_k of each constraint has d_k0 = 1
            // (the cost of t_k), lies in the dual cone and is orthogonal to the optimal point.
            double[][] dual = { new[] { 1, -0.6, -0.8 }, new double[] { 1, 2, -2 }, new[] { 1, 0, -e },
                                new[] { 1, Math.Exp(-2), 2 * Math.Exp(-2) }, new double[] { 1, 48, -32 }, new double[] { 1, 16, -8 } };
            using (Model M = new Model("f6c"))
            {
                ConeDomain[] dom = SixCones();
                Variable[] t = new Variable[6];
                Constraint[] c = new Constraint[6];
                for (int k = 0; k < 6; ++k)
                {
                    t[k] = M.Variable();
                    c[k] = M.Constraint(Vec(t[k], C(Tail[k][0]), C(Tail[k][1])), dom[k]);
                }
                M.Objective(ObjectiveSense.Minimize, new ExprWSum(t, new double[] { 1, 1, 1, 1, 1, 1 }));
                M.Solve();
                for (int k = 0; k < 6; ++k)
                {
                    Near(new[] { Head[k] }, t[k].Level());
                    Near(new[] { Head[k], Tail[k][0], Tail[k][1] }, c[k].Level());
                    Near(dual[k], c[k].Dual());
                }
                Assert.Equal(27 + e + Math.Exp(-2), M.DualObjValue(), 5);
            }
        }

        [Fact]
        public void F6_WrongConeSize()
        {
            using (Model M = new Model("f6e"))
            {
                Assert.Throws<DimensionError>(() => M.Variable(2, Domain.InPExpCone()));
                Variable t = M.Variable();
                Assert.Throws<DimensionError>(() => M.Constraint(Vec(t, t), Domain.InRotatedQCone()));
            }
        }

        [Fact]
        public void F7_PSDVariable()
        {
            // min <C,X> s.t. trace(X) = 1, X psd: the smallest eigenvalue 1 of C, X = vv' with
            // v = (1,-1,0)/sqrt(2); the dual of the trace row is that eigenvalue.
            using (Model M = new Model("f7v"))
            {
                Variable X = M.Variable(3, Domain.IsSymPSD());
                Constraint tr = M.Constraint(new ExprInner(X, new long[] { 0, 4, 8 }, new double[] { 1, 1, 1 }), Domain.EqualsTo(1.0));
                M.Objective(ObjectiveSense.Minimize, new ExprInner(X, new long[] { 0, 1, 3, 4, 8 }, new double[] { 2, 1, 1, 2, 3 }));
                M.Solve();
                Assert.Equal(1.0, M.PrimalObjValue(), 5);
                Near(new[] { 0.5, -0.5, 0, -0.5, 0.5, 0, 0, 0, 0 }, X.Level());
                Near(new[] { 1.0 }, tr.Dual());
                Assert.Throws<DimensionError>(() => M.Variable(new int[] { 3, 3 }, Domain.IsTrilPSD().Axes(2, 0)));
            }
        }

        [Fact]
        public void F7_PSDConstraint()
        {
            // min t s.t. tI + A psd, A = [0 0 2; 0 1 0; 4 0 0]. Symmetrized, A's corner is 3; the
            // lower triangle alone gives 4, and with the axes swapped the upper one gives 2. The
            // dual is vv' with v = (1,0,-1)/sqrt(2) each time. Rows follow the triangle that the
            // first axis indexes: (0,0),(1,0),(1,1),(2,0),(2,1),(2,2), or (0,0),(0,1),(0,2),(1,1),...
            PSDDomain[] dom = { Domain.IsSymPSD(), Domain.IsTrilPSD(), Domain.IsTrilPSD().Axes(1, 0) };
            double[] opt = { 3, 4, 2 };
            double[][] level = { new double[] { 3, 0, 4, 3, 0, 3 }, new double[] { 4, 0, 5, 4, 0, 4 }, new double[] { 2, 0, 2, 3, 0, 2 } };
            double[][] dual = { new[] { 0.5, 0, 0, -0.5, 0, 0.5 }, new[] { 0.5, 0, 0, -0.5, 0, 0.5 }, new[] { 0.5, 0, -0.5, 0, 0, 0.5 } };
            for (int k = 0; k < 3; ++k)
                using (Model M = new Model("f7c"))
                {
                    Variable t = M.Variable();
                    Expression a = new ExprReshape(new[] { 3, 3 }, Vec(t, C(0), C(2), C(0), new ExprWSum(new[] { t, C(1) }, new double[] { 1, 1 }), C(0), C(4), C(0), t));
                    Constraint c = M.Constraint("c", a, dom[k]);
                    M.Objective(ObjectiveSense.Minimize, t);
                    M.Solve();
                    Near(new[] { opt[k] }, t.Level());
                    Near(level[k], c.Level());
                    Near(dual[k], c.Dual());
                    Assert.Throws<NameError>(() => M.Constraint("c", a, dom[k]));
                }
        }

        [Fact]
        public void F7_LinPSDVariableAndConstraint()
        {
            // Entries are lower triangles in column order (0,0),(1,0),(2,0),(1,1),(2,1),(2,2).
            // min X00 + X11 + X22 s.t. X20 = 1: X00 = X22 = 1, X11 = 0.
            using (Model M = new Model("f7l"))
            {
                Variable x = M.Variable(3, Domain.InSVecPSDCone());
                M.Constraint(Entry(x, 2), Domain.EqualsTo(1.0));
                M.Objective(ObjectiveSense.Minimize, new ExprInner(x, new long[] { 0, 3, 5 }, new double[] { 1, 1, 1 }));
                M.Solve();
                Assert.Equal(2.0, M.PrimalObjValue(), 5);
                Near(new double[] { 1, 0, 1, 0, 0, 1 }, x.Level());
            }
            // min t s.t. [t 0 1; 0 t 0; 1 0 t] psd: t = 1, dual vv' with v = (1,0,-1)/sqrt(2).
            using (Model M = new Model("f7m"))
            {
                Variable t = M.Variable();
                Constraint c = M.Constraint(Vec(t, C(0), C(1), t, C(0), t), Domain.InSVecPSDCone());
                M.Objective(ObjectiveSense.Minimize, t);
                M.Solve();
                Near(new[] { 1.0 }, t.Level());
                Near(new double[] { 1, 0, 1, 1, 0, 1 }, c.Level());
                Near(new[] { 0.5, 0, -0.5, 0, 0, 0.5 }, c.Dual());
            }
        }
    }
}
