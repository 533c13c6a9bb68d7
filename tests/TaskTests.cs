/*
 * Checks the dense linear algebra helpers and the Task calls that store and return data without
 * solving: solution values, symmetric matrices, capacity hints and names. NewTask appends the
 * given numbers of variables and constraints to a task made from env. SolveTests and TaskIOTests
 * also use it, so every task in these tests shares one environment, while each test disposes its
 * own task.
 */
using System;
using System.IO;
using evnerel;
using Xunit;

namespace evnerel.Tests
{
    // The low-level Task API and LinAlg (jobs T1-T3, T5, T8).
    public class TaskTests
    {
        /// <summary>
        /// Created once, when the class is first used, and outlives every task made from it.
        /// </summary>
        internal static readonly Env env = new Env();

        [Fact]
        public void T1_LinearAlgebra()
        {
            double[] y = { 3, 4 };
            // y becomes 2*(1, 1) + (3, 4) = (5, 6); dot gives 1*3 + 2*4 = 11.
            LinAlg.axpy(2, 2.0, new double[] { 1, 1 }, y);
            Assert.Equal(new double[] { 5, 6 }, y);
            Assert.Equal(11.0, LinAlg.dot(2, new double[] { 1, 2 }, new double[] { 3, 4 }));
            // a = [1 2; 3 4] stored column by column.
            double[] a = { 1, 3, 2, 4 }, v = { 0, 0 };
            // [1 2; 3 4] times (1, 1) is (3, 7); beta 0 means the old contents of v do not count.
            LinAlg.gemv(transpose.no, 2, 2, 1.0, a, new double[] { 1, 1 }, 0.0, v);
            Assert.Equal(new double[] { 3, 7 }, v);
            double[] c = new double[4];
            // Transposing the first factor gives A'A = [1 3; 2 4][1 2; 3 4] = [10 14; 14 20].
            LinAlg.gemm(transpose.yes, transpose.no, 2, 2, 2, 1.0, a, a, 0.0, c);
            Assert.Equal(new double[] { 10, 14, 14, 20 }, c);
            double[] s = new double[4];
            // A A' = [5 11; 11 25], but only the lower triangle is written, so the upper entry of
            // s keeps its 0.
            LinAlg.syrk(uplo.lo, transpose.no, 2, 2, 1.0, a, 0.0, s);
            Assert.Equal(new double[] { 5, 11, 0, 25 }, s);
            double[] m = { 2, 1, 1, 2 }, w = new double[2];
            // The eigenvalues of [2 1; 1 2] are 1 and 3, in ascending order.
            LinAlg.syeig(uplo.lo, 2, m, w);
            Assert.Equal(1.0, w[0], 12);
            Assert.Equal(3.0, w[1], 12);
            // syevd also overwrites m with eigenvectors. m[2] begins the column for eigenvalue 3,
            // (1, 1)/sqrt(2), whose sign can go either way, hence Math.Abs.
            LinAlg.syevd(uplo.lo, 2, m, w);
            Assert.Equal(3.0, w[1], 12);
            Assert.Equal(Math.Abs(m[2]), Math.Sqrt(0.5), 12);
            double[] p = { 4, 2, 2, 5 };
            // The lower Cholesky factor of [4 2; 2 5] is [2 0; 1 2]: 2 = sqrt(4), 1 = 2/2 and 2 =
            // sqrt(5 - 1).
            LinAlg.potrf(uplo.lo, 2, p);
            Assert.Equal(new double[] { 2, 1 }, new[] { p[0], p[1] });
            Assert.Equal(2.0, p[3], 12);
            // [1 2; 2 1] has eigenvalues -1 and 3, so it is not positive definite.
            Assert.Throws<Error>(() => LinAlg.potrf(uplo.lo, 2, new double[] { 1, 2, 2, 1 }));
        }

        internal static Task NewTask(int numvar, int numcon)
        {
            Task t = new Task(env);
            t.appendvars(numvar);
            t.appendcons(numcon);
            return t;
        }

        [Fact]
        public void T2_PutAndGetSolution()
        {
            using (Task t = NewTask(3, 2))
            {
                t.appendbarvars(new int[] { 2 });
                // The arguments in order are skc, skx, a null array, xc, xx, y, slc, suc, slx, sux
                // and snx.
                t.putsolution(soltype.itr, new[] { stakey.low, stakey.upp }, new[] { stakey.bas, stakey.low, stakey.fix }, null,
                              new double[] { 1, 2 }, new double[] { 3, 4, 5 }, new double[] { 6, 7 }, new double[] { 8, 9 },
                              new double[] { 10, 11 }, new double[] { 12, 13, 14 }, new double[] { 15, 16, 17 }, new double[] { 18, 19, 20 });
                // Constraint 1 gets fix, xc 21, slc 22 and suc 23, while y1 keeps 7. Variable 2
                // gets upp, xx 24, slx 25, sux 26 and snx 27. Then y0 becomes 28 and the slice
                // sets xx0 to 29.
                t.putconsolutioni(1, soltype.itr, stakey.fix, 21, 22, 23);
                t.putvarsolutionj(2, soltype.itr, stakey.upp, 24, 25, 26, 27);
                t.putsolutionyi(0, soltype.itr, 28);
                t.putxxslice(soltype.itr, 0, 1, new double[] { 29 });
                double[] xx = new double[3], xc = new double[2], y = new double[2], slc = new double[2], suc = new double[2];
                double[] slx = new double[3], sux = new double[3], snx = new double[3], part = new double[2];
                stakey[] skc = new stakey[2], skx = new stakey[3];
                t.getxx(soltype.itr, xx); t.getxc(soltype.itr, xc); t.gety(soltype.itr, y);
                t.getslc(soltype.itr, slc); t.getsuc(soltype.itr, suc);
                t.getslx(soltype.itr, slx); t.getsux(soltype.itr, sux); t.getsnx(soltype.itr, snx);
                t.getskc(soltype.itr, skc); t.getskx(soltype.itr, skx);
                Assert.Equal(new double[] { 29, 4, 24 }, xx);
                Assert.Equal(new double[] { 1, 21 }, xc);
                Assert.Equal(new double[] { 28, 7 }, y);
                Assert.Equal(new double[] { 8, 22 }, slc);
                Assert.Equal(new double[] { 10, 23 }, suc);
                Assert.Equal(new double[] { 12, 13, 25 }, slx);
                Assert.Equal(new double[] { 15, 16, 26 }, sux);
                Assert.Equal(new double[] { 18, 19, 27 }, snx);
                Assert.Equal(new[] { stakey.low, stakey.fix }, skc);
                Assert.Equal(new[] { stakey.bas, stakey.low, stakey.upp }, skx);
                // A slice runs from the first index up to, but not including, the last, so 1 to 3
                // returns xx1 and xx2.
                t.getxxslice(soltype.itr, 1, 3, part);
                Assert.Equal(new double[] { 4, 24 }, part);
                t.getsuxslice(soltype.itr, 0, 2, part);
                Assert.Equal(new double[] { 15, 16 }, part);
                solsta sta;
                t.getsolsta(soltype.itr, out sta);
                // A solution entered by hand carries unknown solution and problem status.
                Assert.Equal(solsta.unknown, sta);
                Assert.Equal(prosta.unknown, t.getprosta(soltype.itr));
                // The lower triangle of the 2 by 2 block has 3 entries; none were put, so both
                // getters return zeros.
                double[] bar = new double[3];
                t.getbarxj(soltype.itr, 0, bar);
                t.getbarsslice(soltype.itr, 0, 1, 3, bar);
                Assert.Equal(new double[3], bar);

                // Wrappers check lengths and nulls; the native side checks indexes.
                Assert.Throws<ArrayLengthException>(() => t.getxx(soltype.itr, new double[2]));
                Assert.Throws<NullArrayException>(() => t.getxc(soltype.itr, null));
                Error e = Assert.Throws<Error>(() => t.putvarsolutionj(7, soltype.itr, stakey.bas, 0, 0, 0, 0));
                Assert.Equal(rescode.err_index, e.Code);
                Assert.Contains("Variable index 7", e.Message);
                // No integer solution was ever put.
                e = Assert.Throws<Error>(() => t.getxx(soltype.itg, xx));
                Assert.Equal(rescode.err_no_solution, e.Code);
            }
        }

        [Fact]
        public void T3_SymmetricMatrixStore()
        {
            using (Task t = NewTask(0, 0))
            {
                long[] idx = new long[2];
                // The first matrix is 2 by 2 with (0,0) = 1.5 and (1,0) = -2, the second 3 by 3
                // with (2,1) = 4; idx receives their indexes.
                t.appendsparsesymmatlist(new int[] { 2, 3 }, new long[] { 2, 1 }, new int[] { 0, 1, 2 }, new int[] { 0, 0, 1 },
                                         new double[] { 1.5, -2, 4 }, idx);
                long num;
                t.getnumsymmat(out num);
                Assert.Equal(2, num);
                int dim;
                long nz;
                symmattype type;
                t.getsymmatinfo(idx[1], out dim, out nz, out type);
                Assert.Equal(3, dim);
                Assert.Equal(1, nz);
                int[] subi = new int[2], subj = new int[2];
                double[] val = new double[2];
                t.getsparsesymmat(idx[0], subi, subj, val);
                Assert.Equal(new[] { 0, 1 }, subi);
                Assert.Equal(new[] { 0, 0 }, subj);
                Assert.Equal(new[] { 1.5, -2 }, val);
                // This entry has row 0 below column 1, above the diagonal, while every accepted
                // entry has a row index at least its column index.
                Assert.Throws<Error>(() => t.appendsparsesymmatlist(new int[] { 2 }, new long[] { 1 }, new int[] { 0 }, new int[] { 1 },
                                                                     new double[] { 1 }, new long[1]));
            }
        }

        [Fact]
        public void T5_CapacityHints()
        {
            using (Task t = NewTask(2, 0))
            {
                t.putmaxnumvar(10);
                t.putmaxnumcon(10);
                t.putmaxnumbarvar(2);
                t.putmaxnumanz(100);
                t.putmaxnumcone(5);
                t.putmaxnumqnz(30);
                int maxnumcone;
                long maxnumqnz;
                // The cone and quadratic limits read back exactly as set.
                t.getmaxnumcone(out maxnumcone);
                t.getmaxnumqnz(out maxnumqnz);
                Assert.Equal(5, maxnumcone);
                Assert.Equal(30, maxnumqnz);
            }
        }

        [Fact]
        public void T8_Names()
        {
            string file = Path.Combine(Path.GetTempPath(), "t8names.task");
            using (Task t = NewTask(1, 0))
            {
                t.puttaskname("knapsack");
                t.putobjname("profit");
                t.writedata(file);
            }
            // The task name, then the objective name, each in double quotes, appear in the written
            // file.
            Assert.Contains("\"knapsack\" \"profit\"", File.ReadAllText(file));
        }
    }
}
