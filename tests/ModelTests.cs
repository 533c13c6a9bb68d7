/*
 * Checks the modelling layer on small models with known answers. It covers naming and disposal,
 * variables with dense, sparse and ranged domains, and the expression builders read back as
 * constraint levels. It also covers the primal and dual results of a small LP. Near compares
 * arrays element by element to a number of decimal digits. SmallLP builds one LP that F4 solves as
 * a minimization and F5 as the equivalent maximization, so the same optimum (1.5, 0.5) appears
 * with duals of opposite sign. F5 also covers infeasible and unbounded models and which results
 * can be read after them.
 */
using System;
using System.IO;
using evnerel.fusion;
using Xunit;

namespace evnerel.Tests
{
    // The modelling layer (jobs F1-F5, F8-F16).
    public class ModelTests
    {
        /// <summary>
        /// Checks the lengths first, so a short result fails on its count rather than on an index;
        /// digits is the number of decimal places, as in Assert.Equal.
        /// </summary>
        static void Near(double[] expected, double[] actual, int digits = 5)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.Equal(expected[i], actual[i], digits);
        }

        [Fact]
        public void F1_CreateNameDispose()
        {
            using (Model M = new Model("f1"))
            {
                Assert.Equal("f1", M.GetName());
                // A model with no variables declared already has one variable in its task.
                Assert.Equal(1, M.GetTask().getnumvar());
            }
            Assert.Equal("9.3.0", Model.GetVersion());
            // The static licence settings are only called, and the test passes as long as none of
            // them throws.
            Model.Putlicensepath("/nonexistent/licence.lic");
            Model.Putlicensecode(new int[36]);
            Model.Putlicensewait(true);
        }

        [Fact]
        public void F2_LinearVariables()
        {
            using (Model M = new Model())
            {
                Variable x = M.Variable("x", 2, Domain.GreaterThan(1.0));
                Variable y = M.Variable("y", new int[] { 2, 2 }, Domain.LessThan(new double[] { 1, 2, 3, 4 }));
                Variable z = M.Variable("z", Domain.EqualsTo(3.0));
                RangedVariable r = M.Variable("r", 2, Domain.InRange(-1.0, 2.0));
                // The pattern keeps s(0, 0) and s(2, 1), at linear indices 0 and 7 of the 3x3
                // shape, which are the indices the objective uses.
                Variable s = M.Variable("s", new int[] { 3, 3 }, Domain.GreaterThan(0.0).Sparse(new int[,] { { 0, 0 }, { 2, 1 } }));
                // f has no domain and is tied to z only by the row f - z = 0, so its level 3 comes
                // from z.
                Variable f = M.Variable("f");
                M.Constraint(new ExprWSum(new Expression[] { f, z }, new double[] { 1, -1 }), Domain.EqualsTo(0.0));
                M.Objective(ObjectiveSense.Minimize, new ExprWSum(new Expression[] {
                    new ExprInner(x, new double[] { 1, 1 }), new ExprInner(y, new long[] { 0, 1, 2, 3 }, new double[] { -1, -1, -1, -1 }),
                    z, new ExprInner(r, new double[] { -1, 1 }), new ExprInner(s, new long[] { 0, 7 }, new double[] { 1, 1 }) },
                    new double[] { 1, 1, 1, 1, 1 }));
                // The objective pushes x to its lower bound 1, y to its upper bounds, r0 up to 2,
                // r1 down to -1 and s to 0.
                M.Solve();
                Near(new double[] { 1, 1 }, x.Level());
                Near(new double[] { 1, 2, 3, 4 }, y.Level());
                Near(new double[] { 3 }, f.Level());
                Near(new double[] { 2, -1 }, r.Level());
                // A sparse variable reports one level per pattern entry, so s gives two values.
                Near(new double[] { 0, 0 }, s.Level());
                Assert.Equal(1 + 1 - 10 + 3 - 3, M.PrimalObjValue(), 6);
                Assert.True(M.HasVariable("y") && !M.HasVariable("w"));
                Assert.Same(y, M.GetVariable("y"));
                // x, the first variable declared, is found at index 1.
                Assert.Same(x, M.GetVariable(1));
                // A second variable named x raises NameError.
                Assert.Throws<NameError>(() => M.Variable("x", 1));
            }
            // Patterns out of order: s(1,2) <= 6, s(0,1) <= 3, 0 <= r(1,2) <= 4, 0 <= r(0,1) <= 2.
            // The maximum of s(0,1) + s(1,2) + r(0,1) + 2 r(1,2) is 3 + 6 + 2 + 8, levels in element order.
            using (Model M = new Model())
            {
                int[,] sp = { { 1, 2 }, { 0, 1 } };
                Variable s = M.Variable("s", new int[] { 2, 3 }, Domain.LessThan(new double[] { 6, 3 }).Sparse(sp));
                RangedVariable r = M.Variable("r", new int[] { 2, 3 }, Domain.InRange(new double[] { 0, 0 }, new double[] { 4, 2 }).Sparse(sp));
                M.Objective(ObjectiveSense.Maximize, new ExprWSum(new Expression[] {
                    new ExprInner(s, new long[] { 1, 5 }, new double[] { 1, 1 }), new ExprInner(r, new long[] { 1, 5 }, new double[] { 1, 2 }) }, new double[] { 1, 1 }));
                M.Solve();
                // Levels follow linear index order: s(0, 1) at index 1 comes before s(1, 2) at
                // index 5, so 3 comes first although the bounds listed 6 first.
                Near(new double[] { 3, 6 }, s.Level());
                // r follows the same order: r(0, 1) at 2, then r(1, 2) at 4.
                Near(new double[] { 2, 4 }, r.Level());
                Assert.Equal(19.0, M.PrimalObjValue(), 5);
            }
        }

        [Fact]
        public void F3_Expressions()
        {
            using (Model M = new Model())
            {
                Variable x = M.Variable("x", new int[] { 2, 3 }, Domain.EqualsTo(new double[] { 1, 2, 3, 4, 5, 6 }));
                // Only v(0,1,2) = 7 and v(1,0,1) = 5; permuted by (2,0,1) they go to (2,0,1) and (1,1,0) of 3x2x2.
                Variable v = M.Variable("v", new int[] { 2, 2, 3 }, Domain.EqualsTo(new double[] { 7, 5 }).Sparse(new int[,] { { 0, 1, 2 }, { 1, 0, 1 } }));
                // w(0,1) = 3 and w(1,1) = 4 are the only entries; times 0 and compressed, both stay as empty elements.
                Variable w = M.Variable("w", new int[] { 2, 2 }, Domain.EqualsTo(new double[] { 3, 4 }).Sparse(new int[,] { { 0, 1 }, { 1, 1 } }));
                // u(1,2,0,1) = 4 and u(3,0,1,1) = 6; symmetrized in the last two dimensions.
                Variable u = M.Variable("u", new int[] { 40, 40, 2, 2 }, Domain.EqualsTo(new double[] { 4, 6 }).Sparse(new int[,] { { 1, 2, 0, 1 }, { 3, 0, 1, 1 } }));
                // Each expression goes into an unbounded row, so the row's level is just the
                // expression's value at the fixed variables.
                Func<Expression, Constraint> row = e => M.Constraint(e, Domain.Unbounded());
                Constraint[] c = {
                    row(new ExprWSum(new Expression[] { x, x }, new double[] { 2, -1 })),
                    row(new ExprMulScalarConst(2, x)),
                    row(new ExprWSum(new Expression[] { new ExprInner(x, new long[] { 0, 5 }, new double[] { 1, 1 }), Expr.ConstTerm(5) }, new double[] { 1, 1 })),
                    row(new ExprStack(new Expression[] { x, x }, 1)),
                    row(new ExprReshape(new int[] { 3, 2 }, x)),
                    row(new ExprSumReduce(0, x)),
                    row(new ExprSumReduce(1, x)),
                    row(new ExprTranspose(x)),
                    row(new ExprPermuteDims(new int[] { 1, 0 }, x)),
                    row(new ExprRepeat(x, 0, 2)),
                    row(new ExprMulDiagLeft(3, 2, new int[] { 0, 1, 2, 2 }, new int[] { 0, 1, 0, 1 }, new double[] { 1, 1, 1, 1 }, x)),
                    row(new ExprMulDiagRight(3, 2, new int[] { 0, 1, 2, 2 }, new int[] { 0, 1, 0, 1 }, new double[] { 1, 1, 1, 1 }, x)),
                    row(new ExprMulElement(new double[] { 2, 3 }, new long[] { 1, 4 }, x)),
                    row(new ExprPick(x, new int[,] { { 1, 2 }, { 0, 1 } })),
                    row(new ExprSlice(x, new int[] { 0, 1 }, new int[] { 2, 3 })),
                    row(new ExprPermuteDims(new int[] { 2, 0, 1 }, v)),
                    row(new ExprWSum(new Expression[] { new ExprMulDiagLeft(2, 2, new int[] { 1 }, new int[] { 1 }, new double[] { 2 }, new ExprCompress(new ExprMulScalarConst(0, w))),
                                                        new ExprMulDiagLeft(2, 2, new int[] { 1 }, new int[] { 1 }, new double[] { 2 }, w) }, new double[] { 1, 1 })),
                    row(new ExprPick(new ExprSymmetrize(2, 3, u), new int[,] { { 1, 2, 0, 1 }, { 1, 2, 1, 0 }, { 3, 0, 1, 1 }, { 3, 0, 0, 1 } })),
                };
                M.Solve();
                Near(new double[] { 1, 2, 3, 4, 5, 6 }, c[0].Level());
                Near(new double[] { 2, 4, 6, 8, 10, 12 }, c[1].Level());
                // x[0] + x[5] + 5 = 1 + 6 + 5.
                Near(new double[] { 12 }, c[2].Level());
                // Stacking along dimension 1 puts each row of x twice, side by side.
                Near(new double[] { 1, 2, 3, 1, 2, 3, 4, 5, 6, 4, 5, 6 }, c[3].Level());
                Near(new double[] { 1, 2, 3, 4, 5, 6 }, c[4].Level());
                // Summing over dimension 0 adds the rows, and summing over dimension 1 adds the
                // columns.
                Near(new double[] { 5, 7, 9 }, c[5].Level());
                Near(new double[] { 6, 15 }, c[6].Level());
                Near(new double[] { 1, 4, 2, 5, 3, 6 }, c[7].Level());
                Near(new double[] { 1, 4, 2, 5, 3, 6 }, c[8].Level());
                Near(new double[] { 1, 2, 3, 4, 5, 6, 1, 2, 3, 4, 5, 6 }, c[9].Level());
                // The matrix has entries (0,0), (1,1), (2,0) and (2,1), so the diagonal of it
                // times x is 1, 5 and 3 + 6 = 9.
                Near(new double[] { 1, 5, 9 }, c[10].Level());
                // On the right, the diagonal of x times the same matrix is 1 + 3 and 5 + 6.
                Near(new double[] { 4, 11 }, c[11].Level());
                // Only linear indices 1 and 4 are scaled, to 2 * 2 and 3 * 5; the other entries
                // are 0.
                Near(new double[] { 0, 4, 0, 0, 15, 0 }, c[12].Level());
                Near(new double[] { 6, 2 }, c[13].Level());
                Near(new double[] { 2, 3, 5, 6 }, c[14].Level());
                // Permuting by (2, 0, 1) moves (1, 0, 1) to linear index 4 + 2 = 6 and (0, 1, 2)
                // to 8 + 1 = 9 of the 3x2x2 result.
                Near(new double[] { 0, 0, 0, 0, 0, 0, 5, 0, 0, 7, 0, 0 }, c[15].Level());
                // The compressed zero term adds nothing, and the diagonal entry (1, 1) gives 2 *
                // w(1, 1) = 8.
                Near(new double[] { 0, 8 }, c[16].Level());
                // Each picked value is the mean of u and its mirror in the last two dimensions: (4
                // + 0) / 2 twice, then (6 + 6) / 2 and (0 + 0) / 2.
                Near(new double[] { 2, 2, 6, 0 }, c[17].Level());
                // Index 6 is past the last of x's six elements.
                Assert.Throws<IndexError>(() => new ExprInner(x, new long[] { 6 }, new double[] { 1 }));
                // A dense expression of 3 elements and 2 nonzeros made sparse keeps its counts and gets sp 0, 1, 2.
                WorkStack ws = new WorkStack();
                // Allocates three elements with two nonzeros and no sparsity pattern.
                ws.Alloc_expr(1, 3, 2, false);
                ws.Ensure_sparsity();
                Assert.True(ws.Peek_hassp());
                Assert.Equal(new[] { 2, 3 }, new[] { ws.Peek_nnz(), ws.Peek_nelem() });
                ws.Pop_expr();
                Assert.Equal(new long[] { 0, 1, 2 }, new[] { ws.I64[ws.Sp_base], ws.I64[ws.Sp_base + 1], ws.I64[ws.Sp_base + 2] });
            }
        }

        // min x0 + 2 x1 (or max of its negation) s.t. x0 + x1 >= 2, -1 <= x0 - x1 <= 1, x >= 0.
        static Model SmallLP(ObjectiveSense sense, out Variable x, out Constraint c1, out RangedConstraint c2)
        {
            // Every caller wraps the returned model in a using block; the three outs let tests
            // read levels and duals.
            Model M = new Model("lp");
            x = M.Variable("x", 2, Domain.GreaterThan(0.0));
            c1 = M.Constraint("c1", new ExprInner(x, new double[] { 1, 1 }), Domain.GreaterThan(2.0));
            c2 = M.Constraint("c2", new ExprInner(x, new double[] { 1, -1 }), Domain.InRange(-1.0, 1.0));
            // s flips the costs, so maximizing -(x0 + 2 x1) has the same optimum as the
            // minimization.
            double s = sense == ObjectiveSense.Minimize ? 1 : -1;
            M.Objective("obj", sense, new ExprInner(x, new double[] { s, 2 * s }));
            return M;
        }

        [Fact]
        public void F4_LinearAndRangedConstraints()
        {
            Variable x;
            Constraint c1;
            RangedConstraint c2;
            using (Model M = SmallLP(ObjectiveSense.Minimize, out x, out c1, out c2))
            {
                M.Solve();
                // Both x0 + x1 >= 2 and the upper side x0 - x1 <= 1 are tight, giving (1.5, 0.5)
                // at cost 2.5.
                Near(new double[] { 1.5, 0.5 }, x.Level());
                Near(new double[] { 2 }, c1.Level());
                Near(new double[] { 1 }, c2.Level());
                // The duals solve (1, 2) = y1 (1, 1) + y2 (1, -1), so y1 = 1.5 and y2 = -0.5; all
                // of y2 falls on the active upper side, and the lower side gets 0.
                Near(new double[] { 1.5 }, c1.Dual());
                Near(new double[] { -0.5 }, c2.Dual());
                Near(new double[] { 0 }, c2.LowerDual());
                Near(new double[] { -0.5 }, c2.UpperDual());
                Assert.True(M.HasConstraint("c2") && !M.HasConstraint("c3"));
                Assert.Same(c1, M.GetConstraint("c1"));
                // Index 1 gives c2, the second constraint declared.
                Assert.Same(c2, M.GetConstraint(1));
                // A second constraint named c1 raises NameError.
                Assert.Throws<NameError>(() => M.Constraint("c1", x, Domain.GreaterThan(0.0)));
            }
        }

        [Fact]
        public void F5_ObjectiveStatusesAndDuals()
        {
            Variable x;
            Constraint c1;
            RangedConstraint c2;
            using (Model M = SmallLP(ObjectiveSense.Maximize, out x, out c1, out c2))
            {
                M.Solve();
                Assert.Equal(ProblemStatus.PrimalAndDualFeasible, M.GetProblemStatus());
                Assert.Equal(SolutionStatus.Optimal, M.GetPrimalSolutionStatus());
                Assert.Equal(SolutionStatus.Optimal, M.GetDualSolutionStatus());
                // An LP solve leaves the integer solution undefined.
                Assert.Equal(SolutionStatus.Undefined, M.GetPrimalSolutionStatus(SolutionType.Integer));
                Assert.Equal(-2.5, M.PrimalObjValue(), 6);
                // The primal and dual objectives agree at -2.5, the negation of F4's 2.5.
                Assert.Equal(-2.5, M.DualObjValue(), 6);
                // Duals of a maximization change sign.
                Near(new double[] { -1.5 }, c1.Dual());
                Near(new double[] { 0.5 }, c2.Dual());
                // Both x entries lie above their bound 0, so their duals are 0.
                Near(new double[] { 0, 0 }, x.Dual());
                // With the basic solution selected, levels cannot be read and SolutionError is
                // raised; switching back to the interior solution restores them.
                M.SelectedSolution(SolutionType.Basic);
                Assert.Throws<SolutionError>(() => x.Level());
                M.SelectedSolution(SolutionType.Interior);
                Near(new double[] { 1.5, 0.5 }, x.Level());
            }
            using (Model M = new Model())
            {
                Variable y = M.Variable(2, Domain.GreaterThan(0.0));
                // Nonnegative y cannot sum to at most -1, so the problem is primal infeasible.
                M.Constraint(new ExprInner(y, new double[] { 1, 1 }), Domain.LessThan(-1.0));
                M.Solve();
                Assert.Equal(ProblemStatus.PrimalInfeasible, M.GetProblemStatus());
                Assert.Equal(SolutionStatus.Certificate, M.GetDualSolutionStatus());
                // Only the dual certificate exists, so primal levels are refused; once Certificate
                // is accepted, the dual of y can be read.
                Assert.Throws<SolutionError>(() => y.Level());
                M.AcceptedSolutionStatus(AccSolutionStatus.Certificate);
                Assert.True(y.Dual()[0] > 0);
            }
            using (Model M = new Model())
            {
                Variable y = M.Variable(1, Domain.GreaterThan(0.0));
                // Maximizing y with no upper bound is unbounded, which is reported as dual
                // infeasible with a primal certificate.
                M.Objective(ObjectiveSense.Maximize, y);
                M.Solve();
                Assert.Equal(ProblemStatus.DualInfeasible, M.GetProblemStatus());
                Assert.Equal(SolutionStatus.Certificate, M.GetPrimalSolutionStatus());
            }
        }
    }
}
