/*
 * Builds small linear, conic, quadratic and integer problems, solves each with optimize and checks
 * the reported solutions against values worked out by hand. Every problem starts from
 * TaskTests.NewTask and gets its matrix through Rows. Results are read back through Get, which
 * fills a new array from a getter, and compared with Near to a fixed number of decimals. Several
 * tests change a parameter, a variable type or a constraint and solve the same task again, so each
 * assertion refers to the task as it stands after the latest optimize.
 */
using System;
using evnerel;
using Xunit;

namespace evnerel.Tests
{
    // Problems put into a task and solved by optimize (jobs T11, T2 after a solve, T6, T7).
    public class SolveTests
    {
        const double inf = double.PositiveInfinity;

        /// <summary>
        /// Allocates n values and lets the getter fill them for the given solution type,
        /// interior-point by default; n must match the getter's count, since a wrong length makes
        /// the wrappers throw ArrayLengthException.
        /// </summary>
        static double[] Get(Action<soltype, double[]> get, int n, soltype st = soltype.itr)
        {
            double[] r = new double[n];
            get(st, r);
            return r;
        }

        /// <summary>
        /// Fails first on a length mismatch, then on the first element that differs after both
        /// values are rounded to the given number of decimal places.
        /// </summary>
        static void Near(double[] expected, double[] actual, int digits = 5)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.Equal(expected[i], actual[i], digits);
        }

        /// <summary>
        /// Enters the dense matrix row by row: row i gets one entry for every column, zeros
        /// included, and the pointers 0 and the column count cover its whole subscript and value
        /// arrays.
        /// </summary>
        static void Rows(Task t, double[,] a)
        {
            for (int i = 0; i < a.GetLength(0); ++i)
            {
                int[] sub = new int[a.GetLength(1)];
                double[] val = new double[a.GetLength(1)];
                for (int j = 0; j < sub.Length; ++j) { sub[j] = j; val[j] = a[i, j]; }
                t.putarowlist(new[] { i }, new long[] { 0 }, new long[] { sub.Length }, sub, val);
            }
        }

        [Fact]
        public void T11_LinearEveryBoundKind()
        {
            using (Task t = TaskTests.NewTask(5, 5))
            {
                // One variable per bound kind: x0 free, x1 >= 1, x2 <= 4, x3 = 2 and 0 <= x4 <= 5;
                // infinite values sit on the side a key does not use.
                t.putvarboundlist(new[] { 0, 1, 2, 3, 4 }, new[] { boundkey.fr, boundkey.lo, boundkey.up, boundkey.fx, boundkey.ra },
                                  new[] { -inf, 1, -inf, 2, 0 }, new[] { inf, inf, 4, 2, 5 });
                Rows(t, new double[,] { { 1, -1, 0, 0, 0 }, { 0, 0, 1, 0, 1 }, { 0, 0, -1, 0, 1 }, { 0, 1, 0, 1, 0 }, { 1, 0, 0, 0, 1 } });
                // The rows read x0 - x1 >= -3, x2 + x4 <= 6, 1 <= -x2 + x4 <= 3, x1 + x3 = 4, and
                // x0 + x4 free.
                t.putconboundlist(new[] { 0, 1, 2, 3, 4 }, new[] { boundkey.lo, boundkey.up, boundkey.ra, boundkey.fx, boundkey.fr },
                                  new[] { -3, -inf, 1, 4, -inf }, new[] { inf, 6, 3, 4, inf });
                t.putclist(new[] { 0, 1, 2, 3, 4 }, new double[] { 1, 2, -1, 1, -2 });
                t.putcfix(0.5);
                Assert.Equal(rescode.ok, t.optimize());
                solsta sta;
                t.getsolsta(soltype.itr, out sta);
                Assert.Equal(solsta.optimal, sta);
                Assert.Equal(prosta.prim_and_dual_feas, t.getprosta(soltype.itr));
                // At the optimum x0 - x1 = -3, x2 + x4 = 6 and -x2 + x4 = 3 are all at their
                // bounds; the objective -1 + 4 - 1.5 + 2 - 9 plus the fixed 0.5 gives -5.
                Near(new double[] { -1, 2, 1.5, 2, 4.5 }, Get(t.getxx, 5));
                Near(new double[] { -3, 6, 3, 4, 3.5 }, Get(t.getxc, 5));
                // Row by row y = slc - suc. In column 3 the reduced cost c3 - y3 = 1 - 3 = -2
                // appears as sux3 = 2. The dual objective -3*1 + 4*3 - 6*1.5 - 3*0.5 - 2*2 + 0.5
                // is also -5.
                Near(new double[] { 1, -1.5, -0.5, 3, 0 }, Get(t.gety, 5));
                Near(new double[] { 1, 0, 0, 3, 0 }, Get(t.getslc, 5));
                Near(new double[] { 0, 1.5, 0.5, 0, 0 }, Get(t.getsuc, 5));
                Near(new double[] { 0, 0, 0, 0, 0 }, Get(t.getslx, 5));
                Near(new double[] { 0, 0, 0, 2, 0 }, Get(t.getsux, 5));
                Assert.Equal(-5.0, t.getprimalobj(soltype.itr), 6);
                Assert.Equal(-5.0, t.getdualobj(soltype.itr), 6);
                Assert.False(t.solutiondef(soltype.bas));
                Assert.False(t.solutiondef(soltype.itg));
                // Every array that the native call reads at the count must hold that many elements.
                long[] l1 = { 0 }, l2 = { 0, 0 };
                int[] i1 = { 0 }, i2 = { 0, 1 };
                double[] d1 = { 0 }, d2 = { 0, 0 };
                // Each call gives at least one one-element array where the index list or count
                // calls for two.
                Action[] shortArrays = {
                    () => t.putvarboundlist(i2, new[] { boundkey.fr }, d2, d2), () => t.putconboundlist(i2, new[] { boundkey.fr, boundkey.fr }, d2, d1),
                    () => t.putarowlist(i2, l2, l1, i2, d2), () => t.putacollist(i2, l1, l2, i2, d2), () => t.putaijlist(2, i2, i1, d2),
                    () => t.putclist(i2, d1), () => t.putcslice(0, 2, d1), () => t.putbarcj(0, l2, d1), () => t.putbarcblocktriplet(i2, i2, i1, d2),
                    () => t.putbararowlist(i2, l1, l2, i2, l2, l2, d2), () => t.putbaraijlist(i2, i2, l2, l1, l2, d2),
                    () => t.generatevarnames(i2, "x", i1, l1), () => t.generateconnames(i2, "c", i1, l1) };
                foreach (Action a in shortArrays)
                    Assert.Throws<ArrayLengthException>(a);
            }
        }

        [Fact]
        public void T11_Maximization()
        {
            using (Task t = TaskTests.NewTask(2, 2))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.lo, 0, inf);
                Rows(t, new double[,] { { 1, 2 }, { 3, 1 } });
                t.putconboundlist(new[] { 0, 1 }, new[] { boundkey.up, boundkey.up }, new[] { -inf, -inf }, new double[] { 4, 6 });
                t.putclist(new[] { 0, 1 }, new double[] { 1, 1 });
                t.putobjsense(objsense.maximize);
                t.optimize();
                // Both rows bind: x0 = 4 - 2*x1 turns 3*x0 + x1 = 6 into 12 - 5*x1 = 6, so x1 =
                // 1.2, x0 = 1.6 and the objective is 2.8.
                Near(new double[] { 1.6, 1.2 }, Get(t.getxx, 2));
                // The duals solve y0 + 3*y1 = 1 and 2*y0 + y1 = 1, giving 0.4 and 0.2, and suc is
                // expected as their negatives under maximization.
                Near(new double[] { 0.4, 0.2 }, Get(t.gety, 2));
                Near(new double[] { -0.4, -0.2 }, Get(t.getsuc, 2));
                Assert.Equal(2.8, t.getprimalobj(soltype.itr), 6);
                Assert.Equal(2.8, t.getdualobj(soltype.itr), 6);
            }
        }

        [Fact]
        public void T11_QuadraticAndRotatedCones()
        {
            // min x0 + x3, (x0,x1,x2) in Q, x1 + x2 = 2, (x3,x4,x5) in Qr, x4 = 1, x5 = x4.
            using (Task t = TaskTests.NewTask(6, 2))
            {
                t.putvarboundlistconst(new[] { 0, 1, 2, 3, 5 }, boundkey.fr, -inf, inf);
                t.putvarboundlistconst(new[] { 4 }, boundkey.fx, 1, 1);
                Rows(t, new double[,] { { 0, 1, 1, 0, 0, 0 }, { 0, 0, 0, 0, -1, 1 } });
                t.putconboundlist(new[] { 0, 1 }, new[] { boundkey.fx, boundkey.fx }, new double[] { 2, 0 }, new double[] { 2, 0 });
                t.putclist(new[] { 0, 3 }, new double[] { 1, 1 });
                // Two empty cones are appended and then redefined in place by putcone, so the
                // count stays 2.
                t.appendcone(conetype.quad, 0, new int[0]);
                t.appendcone(conetype.quad, 0, new int[0]);
                t.putcone(0, conetype.quad, 0, new[] { 0, 1, 2 });
                t.putcone(1, conetype.rquad, 0, new[] { 3, 4, 5 });
                Assert.Equal(2, t.getnumcone());
                t.optimize();
                // The quadratic cone is smallest at x1 = x2 = 1, giving x0 = sqrt(2). The rotated
                // cone 2*x3*x4 >= x5^2 with x4 = x5 = 1 gives x3 = 0.5.
                Near(new double[] { Math.Sqrt(2), 1, 1, 0.5, 1, 1 }, Get(t.getxx, 6));
                Assert.Equal(Math.Sqrt(2) + 0.5, t.getprimalobj(soltype.itr), 6);
                Assert.Equal(Math.Sqrt(2) + 0.5, t.getdualobj(soltype.itr), 6);
                // Both cone kinds are self-dual, so the conic duals must lie in the same cones, up
                // to 1e-7.
                double[] snx = Get(t.getsnx, 6);
                Assert.True(snx[0] >= Math.Sqrt(snx[1] * snx[1] + snx[2] * snx[2]) - 1e-7);
                Assert.True(2 * snx[3] * snx[4] >= snx[5] * snx[5] - 1e-7 && snx[3] >= 0);
            }
        }

        [Fact]
        public void T11_InfeasibleAndUnbounded()
        {
            using (Task t = TaskTests.NewTask(2, 1))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.lo, 0, inf);
                Rows(t, new double[,] { { 1, 1 } });
                t.putconboundlistconst(new[] { 0 }, boundkey.up, -inf, -1);
                t.optimize();
                solsta sta;
                t.getsolsta(soltype.itr, out sta);
                Assert.Equal(solsta.prim_infeas_cer, sta);
                Assert.Equal(prosta.prim_infeas, t.getprosta(soltype.itr));
                // Farkas: y = -suc, slx = suc, and the dual objective suc > 0.
                double suc = Get(t.getsuc, 1)[0];
                // With y = -suc, each column's reduced cost 0 - (1)(-suc) must equal slx, and the
                // dual objective -suc times the bound -1 is positive.
                Assert.True(suc > 0);
                Near(new double[] { suc, suc }, Get(t.getslx, 2));
            }
            using (Task t = TaskTests.NewTask(2, 1))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.lo, 0, inf);
                Rows(t, new double[,] { { 1, -1 } });
                t.putconboundlistconst(new[] { 0 }, boundkey.up, -inf, 1);
                t.putclist(new[] { 0 }, new double[] { -1 });
                t.optimize();
                Assert.Equal(prosta.dual_infeas, t.getprosta(soltype.itr));
                // Minimizing -x0 with x0 - x1 <= 1 and x >= 0 is unbounded along growing x0 = x1,
                // and getxx holds such a direction.
                double[] ray = Get(t.getxx, 2);
                Assert.True(ray[0] > 0 && ray[0] - ray[1] <= 1e-8 && ray[1] >= -1e-8);
            }
        }

        [Fact]
        public void T6_QuadraticObjectiveAndConstraint()
        {
            // min x0^2 + x1^2 - x0 (Q = 2I) s.t. x0 + x1 >= 1: x = (0.75, 0.25), objective -0.125.
            using (Task t = TaskTests.NewTask(2, 1))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.fr, -inf, inf);
                Rows(t, new double[,] { { 1, 1 } });
                t.putconboundlistconst(new[] { 0 }, boundkey.lo, 1, inf);
                t.putclist(new[] { 0 }, new double[] { -1 });
                // Half of x'Qx with the diagonal 2, 2 gives x0^2 + x1^2.
                t.putqobj(new[] { 0, 1 }, new[] { 0, 1 }, new double[] { 2, 2 });
                t.optimize();
                // The row binds and 2*x0 - 1 = 2*x1, so x0 = x1 + 0.5 and x0 + x1 = 1 give 0.75
                // and 0.25; 0.5625 + 0.0625 - 0.75 = -0.125.
                Near(new double[] { 0.75, 0.25 }, Get(t.getxx, 2));
                Assert.Equal(-0.125, t.getprimalobj(soltype.itr), 6);
                Assert.Equal(-0.125, t.getdualobj(soltype.itr), 6);
            }
            // max x0 + x1 s.t. x0^2 + x1^2 <= 2 (Q = 2I, row 0), written with putqconk and putqobjij.
            using (Task t = TaskTests.NewTask(2, 1))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.fr, -inf, inf);
                t.putconboundlistconst(new[] { 0 }, boundkey.up, -inf, 2);
                t.putqconk(0, new[] { 0, 1 }, new[] { 0, 1 }, new double[] { 2, 2 });
                t.putclist(new[] { 0, 1 }, new double[] { 1, 1 });
                t.putobjsense(objsense.maximize);
                t.optimize();
                // The objective pushes along (1, 1), so the optimum is where x0 = x1 meets the
                // circle x0^2 + x1^2 = 2, and the row's activity is 2.
                Near(new double[] { 1, 1 }, Get(t.getxx, 2));
                Assert.Equal(2.0, Get(t.getxc, 1)[0], 5);
                // A constraint-index array shorter than the terms, or than the count, is refused.
                Assert.Throws<ArrayLengthException>(() => t.putqcon(new[] { 0 }, new[] { 0, 1 }, new[] { 0, 1 }, new double[] { 2, 2 }));
                Assert.Throws<ArrayLengthException>(() => t.putqcon(2, new[] { 0 }, new[] { 0, 1 }, new[] { 0, 1 }, new double[] { 2, 2 }));
                // A non-convex constraint is refused.
                t.putqcon(new[] { 0 }, new[] { 1 }, new[] { 0 }, new double[] { 1 });
                Error e = Assert.Throws<Error>(() => t.optimize());
                Assert.Equal(rescode.err_inv_problem, e.Code);
            }
        }

        [Fact]
        public void T7_IntegerVariables()
        {
            // Knapsack: max 10a + 7b + 4c, 5a + 4b + 3c <= 8, a + b + c <= 2, a, b, c in {0, 1}:
            // (1, 0, 1) with 14, while the relaxation reaches 15.25.
            using (Task t = TaskTests.NewTask(3, 2))
            {
                t.putvarboundlistconst(new[] { 0, 1, 2 }, boundkey.ra, 0, 1);
                Rows(t, new double[,] { { 5, 4, 3 }, { 1, 1, 1 } });
                t.putconboundlist(new[] { 0, 1 }, new[] { boundkey.up, boundkey.up }, new[] { -inf, -inf }, new double[] { 8, 2 });
                t.putclist(new[] { 0, 1, 2 }, new double[] { 10, 7, 4 });
                t.putobjsense(objsense.maximize);
                t.putvartypelist(new[] { 0, 1 }, new[] { variabletype.type_int, variabletype.type_int });
                t.putvartype(2, variabletype.type_int);
                t.optimize();
                // After an integer solve only the integer solution exists.
                Assert.False(t.solutiondef(soltype.itr));
                solsta sta;
                t.getsolsta(soltype.itg, out sta);
                Assert.Equal(solsta.integer_optimal, sta);
                // (1, 1, 0) weighs 9 and (0, 1, 1) earns 11, so (1, 0, 1) wins with 10 + 4 = 14,
                // and its weight 5 + 3 = 8 fills row 0.
                Near(new double[] { 1, 0, 1 }, Get(t.getxx, 3, soltype.itg));
                Assert.Equal(14.0, t.getprimalobj(soltype.itg), 6);
                Assert.Equal(8.0, Get(t.getxc, 2, soltype.itg)[0], 6);
                // Without integer variables the relaxation is better.
                t.putvartypelist(new[] { 0, 1, 2 }, new[] { variabletype.type_cont, variabletype.type_cont, variabletype.type_cont });
                t.optimize();
                // The relaxation takes a = 1 and b = 0.75 to fill the weight 8, reaching 10 + 5.25
                // = 15.25.
                Assert.True(t.getprimalobj(soltype.itr) > 14.5);
            }
            // 2a = 1 has no integer solution.
            using (Task t = TaskTests.NewTask(1, 1))
            {
                // The row allows only a = 0.5, which is not integral.
                t.putvarboundlistconst(new[] { 0 }, boundkey.ra, 0, 5);
                Rows(t, new double[,] { { 2 } });
                t.putconboundlistconst(new[] { 0 }, boundkey.fx, 1, 1);
                t.putvartype(0, variabletype.type_int);
                t.optimize();
                Assert.Equal(prosta.prim_infeas, t.getprosta(soltype.itg));
            }
            // Max 7a + 5b, 4a + 3b <= 17, 2a + 5b <= 16, a, b in {0..10}: the relaxation (4.25, 0) needs a
            // branch, so with none allowed the search stops with open nodes though (0, 0) is feasible.
            using (Task t = TaskTests.NewTask(2, 2))
            {
                t.putvarboundlistconst(new[] { 0, 1 }, boundkey.ra, 0, 10);
                Rows(t, new double[,] { { 4, 3 }, { 2, 5 } });
                t.putconboundlist(new[] { 0, 1 }, new[] { boundkey.up, boundkey.up }, new[] { -inf, -inf }, new double[] { 17, 16 });
                t.putclist(new[] { 0, 1 }, new double[] { 7, 5 });
                t.putobjsense(objsense.maximize);
                t.putvartypelist(new[] { 0, 1 }, new[] { variabletype.type_int, variabletype.type_int });
                t.putnaintparam("mio_max_num_branches", 0);
                Assert.Equal(rescode.trm_max_iterations, t.optimize());
                solsta sta;
                t.getsolsta(soltype.itg, out sta);
                Assert.Equal(solsta.unknown, sta);
                Assert.Equal(prosta.unknown, t.getprosta(soltype.itg));
                // With branching the optimum is (4, 0) with 28.
                t.putnaintparam("mio_max_num_branches", 1000);
                // (4, 0) uses 16 of 17 and 8 of 16, while (3, 1) earns 26 and (2, 2) earns 24, so
                // 28 is the optimum.
                Assert.Equal(rescode.ok, t.optimize());
                Assert.Equal(28.0, t.getprimalobj(soltype.itg), 6);
            }
        }
    }
}
