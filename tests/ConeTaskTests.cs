/*
 * Builds small conic problems directly on a Task, solves them with optimize and checks the
 * interior solution against values worked out by hand. Get reads a solution array through any
 * getter and Near compares arrays entry by entry. Solve serves the exponential and power cone
 * cases: it sets bounds, an optional linear row, the objective and one cone over all variables,
 * then checks status, point and both objectives. Each task sits in a using block, so it is
 * disposed after its checks.
 */
using System;
using evnerel;
using Xunit;

namespace evnerel.Tests
{
    // Semidefinite, exponential and power cones put into a task and solved by optimize (job T11).
    public class ConeTaskTests
    {
        /// <summary>
        /// Infinite bounds leave a variable free in the bound lists.
        /// </summary>
        const double inf = double.PositiveInfinity;
        static readonly double r2 = Math.Sqrt(2);

        /// <summary>
        /// Allocates n entries and fills them from the interior solution through a getter such as
        /// t.getxx or t.gety.
        /// </summary>
        static double[] Get(Action<soltype, double[]> get, int n)
        {
            double[] r = new double[n];
            get(soltype.itr, r);
            return r;
        }

        /// <summary>
        /// A length mismatch fails first; then each pair must agree when rounded to 5 decimal
        /// places.
        /// </summary>
        static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.Equal(expected[i], actual[i], 5);
        }

        [Fact]
        public void T11_Semidefinite()
        {
            // min <A,X> s.t. trace(X) = 1, A = [2 1 0; 1 2 1; 0 1 2]: lambda_min = 2 - sqrt(2),
            // X = v v' with v = (1, -sqrt(2), 1)/2, and S = A - y I.
            using (Task t = TaskTests.NewTask(0, 1))
            {
                // A single 3x3 semidefinite variable, index 0 below.
                t.appendbarvars(new[] { 3 });
                // The lower triangle of A as (row, col, value): (0,0)=2, (1,0)=1, (1,1)=2,
                // (2,1)=1, (2,2)=2; (2,0) stays 0.
                t.putbarcblocktriplet(new int[5], new[] { 0, 1, 1, 2, 2 }, new[] { 0, 0, 1, 1, 2 }, new double[] { 2, 1, 2, 1, 2 });
                long[] idx = new long[1];
                // The identity of order 3; its index lands in idx[0].
                t.appendsparsesymmatlist(new[] { 3 }, new long[] { 3 }, new[] { 0, 1, 2 }, new[] { 0, 1, 2 }, new double[] { 1, 1, 1 }, idx);
                // Row 0 gets one term on bar variable 0, entries 0 to 1 of the list: weight 1 on
                // the identity, so the row is trace(X).
                t.putbaraijlist(new[] { 0 }, new[] { 0 }, new long[] { 0 }, new long[] { 1 }, idx, new double[] { 1 });
                t.putconboundlistconst(new[] { 0 }, boundkey.fx, 1, 1);
                t.optimize();
                Assert.Equal(2 - r2, t.getprimalobj(soltype.itr), 5);
                Assert.Equal(2 - r2, t.getdualobj(soltype.itr), 5);
                double[] barx = new double[6], bars = new double[6], y = Get(t.gety, 1);
                t.getbarxj(soltype.itr, 0, barx);
                t.getbarsj(soltype.itr, 0, bars);
                // Entries follow the lower triangle column by column,
                // (0,0),(1,0),(2,0),(1,1),(2,1),(2,2): v0 v0 = 0.25, v1 v0 = -sqrt(2)/4, v1 v1 =
                // 0.5.
                Near(new double[] { 0.25, -r2 / 4, 0.25, 0.5, -r2 / 4, 0.25 }, barx);
                Assert.Equal(2 - r2, y[0], 5);
                // S = A - yI keeps A's off-diagonal entries and lowers each diagonal one by y, so
                // with y = 2 - sqrt(2) the diagonal is sqrt(2).
                Near(new double[] { 2 - y[0], 1, 0, 2 - y[0], 1, 2 - y[0] }, bars);
                Near(new double[] { r2, 1, 0, r2, 1, r2 }, bars);
                double[] xs = new double[6], ss = new double[6];
                // A slice over bar variables 0 up to 1, six entries long, must equal the
                // single-variable reads exactly.
                t.getbarxslice(soltype.itr, 0, 1, 6, xs);
                t.getbarsslice(soltype.itr, 0, 1, 6, ss);
                Assert.Equal(barx, xs);
                Assert.Equal(bars, ss);
            }
            // min x0 + X00 + 0.4 X11 s.t. X10 = 1, x1 + X00 = 4, x2 = 4, (x0, x1, x2) in Q:
            // X = [1 1; 1 1], x = (5, 3, 4), objective 6.4; y = (0.8, 0.6), S = 0.4 [1 -1; -1 1].
            using (Task t = TaskTests.NewTask(3, 2))
            {
                // One 2x2 semidefinite variable beside the three scalars x0, x1, x2.
                t.appendbarvars(new[] { 2 });
                // x0 and x1 free, x2 fixed at 4.
                t.putvarboundlist(new[] { 0, 1, 2 }, new[] { boundkey.fr, boundkey.fr, boundkey.fx }, new[] { -inf, -inf, 4 }, new[] { inf, inf, 4 });
                t.putclist(new[] { 0 }, new double[] { 1 });
                // A diagonal C giving X00 + 0.4 X11 in the objective.
                t.putbarcblocktriplet(new int[2], new[] { 0, 1 }, new[] { 0, 1 }, new double[] { 1, 0.4 });
                long[] idx = new long[2];
                // Matrix 0 stores only (1,0) = 0.5; its inner product with X counts (1,0) and
                // (0,1), giving X10. Matrix 1 is the unit at (0,0), giving X00.
                t.appendsparsesymmatlist(new[] { 2, 2 }, new long[] { 1, 1 }, new[] { 1, 0 }, new[] { 0, 0 }, new double[] { 0.5, 1 }, idx);
                // Row 0 takes matrix 0 and row 1 takes matrix 1, one term each with weight 1.
                t.putbararowlist(new[] { 0, 1 }, new long[] { 0, 1 }, new long[] { 1, 2 }, new[] { 0, 0 }, new long[] { 1, 1 }, idx, new double[] { 1, 1 });
                // Adds x1 to row 1, so that row reads x1 + X00.
                t.putarowlist(new[] { 1 }, new long[] { 0 }, new long[] { 1 }, new[] { 1 }, new double[] { 1 });
                t.putconboundlist(new[] { 0, 1 }, new[] { boundkey.fx, boundkey.fx }, new double[] { 1, 4 }, new double[] { 1, 4 });
                // x0 heads the cone, so x0 >= ||(x1, x2)||; with x1 = 4 - 1 = 3 and x2 = 4, x0 is
                // 5.
                t.appendcone(conetype.quad, 0, new[] { 0, 1, 2 });
                t.optimize();
                Near(new double[] { 5, 3, 4 }, Get(t.getxx, 3));
                double[] barx = new double[3], bars = new double[3];
                t.getbarxj(soltype.itr, 0, barx);
                t.getbarsj(soltype.itr, 0, bars);
                Near(new double[] { 1, 1, 1 }, barx);
                // S = C - 0.8 A0 - 0.6 A1: S00 = 1 - 0.6 = 0.4, S10 = -0.8 * 0.5 = -0.4, S11 =
                // 0.4.
                Near(new double[] { 0.4, -0.4, 0.4 }, bars);
                Near(new double[] { 0.8, 0.6 }, Get(t.gety, 2));
                // The cone dual is orthogonal to x = (5,3,4): 5 - 0.6*3 - 0.8*4 = 0.
                Near(new double[] { 1, -0.6, -0.8 }, Get(t.getsnx, 3));
                Near(new double[] { 1, 4 }, Get(t.getxc, 2));
                // Primal objective 5 + 1 + 0.4 * 1 = 6.4.
                Assert.Equal(6.4, t.getprimalobj(soltype.itr), 5);
                Assert.Equal(6.4, t.getdualobj(soltype.itr), 5);
            }
        }

        // Optimizes c'x over x in the cone ct(alpha) with the variables fix[j] fixed (NaN: free)
        // and, if row is given, row'x = rhs; then compares x and both objectives with c'xopt.
        static void Solve(conetype ct, double alpha, objsense sense, double[] c, double[] fix, double[] row, double rhs, double[] xopt)
        {
            int n = c.Length;
            int[] all = new int[n];
            for (int j = 0; j < n; ++j) all[j] = j;
            // With row null the task is created with no constraints.
            using (Task t = TaskTests.NewTask(n, row == null ? 0 : 1))
            {
                // NaN in fix leaves variable j free over (-inf, inf); any other value fixes it at
                // that value.
                for (int j = 0; j < n; ++j)
                    t.putvarboundlistconst(new[] { j }, double.IsNaN(fix[j]) ? boundkey.fr : boundkey.fx,
                                           double.IsNaN(fix[j]) ? -inf : fix[j], double.IsNaN(fix[j]) ? inf : fix[j]);
                if (row != null)
                {
                    // The single row spans all n variables, list entries 0 to n, with coefficients
                    // row.
                    t.putarowlist(new[] { 0 }, new long[] { 0 }, new long[] { n }, all, row);
                    t.putconboundlistconst(new[] { 0 }, boundkey.fx, rhs, rhs);
                }
                t.putclist(all, c);
                t.putobjsense(sense);
                // One cone of type ct over every variable in index order; alpha is passed as 0 for
                // the exponential cases and as the exponent for the power cases.
                t.appendcone(ct, alpha, all);
                t.optimize();
                solsta sta;
                t.getsolsta(soltype.itr, out sta);
                // The interior solution must be optimal before its values are compared.
                Assert.Equal(solsta.optimal, sta);
                Near(xopt, Get(t.getxx, n));
                // Both objectives must equal c'xopt, so xopt also fixes the expected optimum
                // value.
                double obj = 0;
                for (int j = 0; j < n; ++j) obj += c[j] * xopt[j];
                Assert.Equal(obj, t.getprimalobj(soltype.itr), 5);
                Assert.Equal(obj, t.getdualobj(soltype.itr), 5);
            }
        }

        [Fact]
        public void T11_ExponentialAndPowerCones()
        {
            // Each case lists c, the fixed values, an optional row with its right-hand side, and
            // the expected x.
            double nan = double.NaN;
            // x0 >= x1 exp(x2/x1), x1 = 1: min x0 - 3 x2 at exp(x2) = 3.
            Solve(conetype.pexp, 0, objsense.minimize, new double[] { 1, 0, -3 }, new[] { nan, 1, nan }, null, 0, new[] { 3, 1, Math.Log(3) });
            // u >= -w exp(v/w - 1), w = -1: min u + 2v at exp(-v - 1) = 2.
            Solve(conetype.dexp, 0, objsense.minimize, new double[] { 1, 2, 0 }, new[] { nan, nan, -1 }, null, 0, new[] { 2, -1 - Math.Log(2), -1 });
            // max x2 with x0^a x1^(1-a) >= |x2|, x0 + x1 = 1 (times 2 for a = 0.5): x0 = a, x1 = 1 - a.
            Solve(conetype.ppow, 0.5, objsense.maximize, new double[] { 0, 0, 1 }, new[] { nan, nan, nan }, new double[] { 1, 1, 0 }, 2, new double[] { 1, 1, 1 });
            // With x0 + x1 = 1 the product x0^0.3 x1^0.7 peaks at x0 = 0.3, x1 = 0.7, so x2
            // reaches 0.3^0.3 * 0.7^0.7.
            Solve(conetype.ppow, 0.3, objsense.maximize, new double[] { 0, 0, 1 }, new[] { nan, nan, nan }, new double[] { 1, 1, 0 }, 1,
                  new[] { 0.3, 0.7, Math.Pow(0.3, 0.3) * Math.Pow(0.7, 0.7) });
            // (x0/a)^a (x1/(1-a))^(1-a) >= |(0.6, 0.8)| = 1: min x0 + x1 = 1 at x0 = a, x1 = 1 - a.
            Solve(conetype.dpow, 0.3, objsense.minimize, new double[] { 1, 1, 0, 0 }, new[] { nan, nan, 0.6, 0.8 }, null, 0, new[] { 0.3, 0.7, 0.6, 0.8 });
        }
    }
}
