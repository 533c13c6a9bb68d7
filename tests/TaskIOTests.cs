/*
 * Exercises a task's files, log stream, callbacks, information items and parameters on the small
 * conic problem built by ConeTask, which every test here starts from. Log appends each text chunk
 * the task writes. Stop and Iterations are callbacks whose counters are read after optimize
 * returns. Files live in the temporary directory, and the reading task is made from the shared
 * environment in TaskTests.
 */
using System;
using System.IO;
using evnerel;
using Xunit;

namespace evnerel.Tests
{
    // Files, summary, remote optimization, log, callbacks, information items and solver parameters
    // of a task (T9, T10, T4).
    public class TaskIOTests
    {
        const double inf = double.PositiveInfinity;

        // min x0 + x1 + x2 s.t. x0 >= ||(x1, x2)||, x1 + 2 x2 >= 2, x1 <= 3, x2 >= 0.
        static Task ConeTask()
        {
            Task t = TaskTests.NewTask(3, 1);
            t.putvarboundlist(new[] { 0, 1, 2 }, new[] { boundkey.fr, boundkey.up, boundkey.lo }, new[] { -inf, -inf, 0 }, new[] { inf, 3, inf });
            t.putarowlist(new[] { 0 }, new long[] { 0 }, new long[] { 2 }, new[] { 1, 2 }, new double[] { 1, 2 });
            t.putconboundlistconst(new[] { 0 }, boundkey.lo, 2, inf);
            t.putclist(new[] { 0, 1, 2 }, new double[] { 1, 1, 1 });
            t.appendcone(conetype.quad, 0, new[] { 0, 1, 2 });
            return t;
        }

        /// <summary>
        /// Keeps every chunk written to a linked stream, in order, so assertions can search the
        /// whole log.
        /// </summary>
        class Log : Stream
        {
            public string Text = "";
            public override void streamCB(string str) { Text += str; }
        }

        class Stop : Progress
        {
            public int Calls;
            /// <summary>
            /// Returns 0 on the first two calls and 1 from the third on, so optimize ends with
            /// trm_user_callback and Calls is exactly 3.
            /// </summary>
            public override int progress(callbackcode caller) { return ++Calls >= 3 ? 1 : 0; }
        }

        class Iterations : DataCallback
        {
            public int Last = -1;
            public bool Growing = true;
            /// <summary>
            /// Growing turns false for good once a call repeats or lowers the iteration count or
            /// passes arrays of other lengths; Last starts at -1, so a first count of 0 passes.
            /// </summary>
            public override int callback(callbackcode caller, double[] douinf, int[] intinf, long[] lintinf)
            {
                int it = intinf[(int)iinfitem.intpnt_iter];
                Growing = Growing && it > Last && douinf.Length == 90 && intinf.Length == 101 && lintinf.Length == 13;
                Last = it;
                return 0;
            }
        }

        [Fact]
        public void T9_WriteReadSolutionAndSummary()
        {
            string file = Path.Combine(Path.GetTempPath(), "t9.task"), solfile = Path.Combine(Path.GetTempPath(), "t9.sol");
            double expected;
            using (Task t = ConeTask())
            {
                t.optimize();
                expected = t.getprimalobj(soltype.itr);
                t.writedata(file);
            }
            // The task starts empty, so every count asserted below comes from the file.
            using (Task t = new Task(TaskTests.env))
            {
                t.readdata(file);
                Assert.Equal(3, t.getnumvar());
                Assert.Equal(1, t.getnumcone());
                t.optimize();
                Assert.Equal(expected, t.getprimalobj(soltype.itr), 6);
                // Format code 1 with 0 as the last argument is accepted for this file, and
                // changing either one throws.
                t.readdataformat(file, 1, 0);
                Assert.Throws<Error>(() => t.readdataformat(file, 2, 0));
                Assert.Throws<Error>(() => t.readdataformat(file, 1, 1));
                Error e = Assert.Throws<Error>(() => t.readdata(file + ".missing"));
                Assert.Equal(rescode.err_file_open, e.Code);

                // The text is loaded as the basic solution, and the values read back are the ones
                // it supplies.
                File.WriteAllText(solfile, "prosta 1\nsolsta 1\ncon 0 3 2 0.5 0\nvar 1 1 -1 0 0 0.25\n");
                t.readsolution(soltype.bas, solfile);
                double[] xx = new double[3], y = new double[1];
                t.getxx(soltype.bas, xx);
                t.gety(soltype.bas, y);
                Assert.Equal(new double[] { 0, -1, 0 }, xx);
                Assert.Equal(0.5, y[0]);

                Log log = new Log();
                // The summary goes to the log stream, so the stream must be linked before
                // readsummary to capture it.
                t.linkfunctotaskstream(streamtype.log, log);
                t.readsummary(streamtype.log);
                Assert.Contains("Variables: 3", log.Text);
                Assert.Contains("Basic solution", log.Text);
            }
        }

        [Fact]
        public void T10_RemoteOptimization()
        {
            using (Task t = ConeTask())
            {
                t.optimize();
                double local = t.getprimalobj(soltype.itr);
                t.putoptserverhost("http://localhost:30080");
                // The same problem is solved by a server expected on the local machine, and the
                // remote objective must match the local one to six decimals.
                Assert.Equal(rescode.ok, t.optimizermt("localhost", "30080"));
                Assert.Equal(local, t.getprimalobj(soltype.itr), 6);
                int respavailable;
                rescode resp, trm;
                // A token the server never issued gives no response, so respavailable is 0.
                t.asyncgetresult("localhost", "30080", "unknown-token", out respavailable, out resp, out trm);
                Assert.Equal(0, respavailable);
            }
        }

        [Fact]
        public void LogCallbacksAndInformation()
        {
            using (Task t = ConeTask())
            {
                Log log = new Log();
                Iterations data = new Iterations();
                t.linkfunctotaskstream(streamtype.log, log);
                t.putcallbackfunc(data);
                t.optimize();
                Assert.Contains("Interior-point optimizer", log.Text);
                // The callback's last iteration count must equal the information item read after
                // the solve.
                Assert.True(data.Growing && data.Last > 1);
                Assert.Equal(data.Last, t.getintinf(iinfitem.intpnt_iter));
                Assert.Equal(t.getprimalobj(soltype.itr), t.getdouinf(dinfitem.sol_itr_primal_obj));
                Assert.Equal(3, t.getintinf(iinfitem.opt_numvar));

                t.linkfunctotaskstream(streamtype.log, null);
                // The cast selects the DataCallback overload so that null removes the data
                // callback before Stop is registered.
                t.putcallbackfunc((DataCallback)null);
                Stop stop = new Stop();
                t.putcallbackfunc(stop);
                Assert.Equal(rescode.trm_user_callback, t.optimize());
                Assert.Equal(3, stop.Calls);
                solsta sta;
                t.getsolsta(soltype.itr, out sta);
                // An interrupted solve leaves the interior-point status unknown.
                Assert.Equal(solsta.unknown, sta);
            }
        }

        [Fact]
        public void T4_SolverParameters()
        {
            string file = Path.Combine(Path.GetTempPath(), "t4.par");
            using (Task t = ConeTask())
            {
                t.putintparam(iparam.intpnt_max_iterations, 1);
                // One iteration cannot reach the tolerances, so the solve ends early.
                Assert.Equal(rescode.trm_max_iterations, t.optimize());
                t.putnaintparam("intpnt_max_iterations", 400);
                t.putdouparam(dparam.intpnt_co_tol_rel_gap, 1e-9);
                t.putnadouparam("intpnt_co_tol_pfeas", 1e-9);
                t.putstrparam(sparam.remote_optserver_host, "localhost");
                t.putnastrparam("remote_optserver_host", "localhost");
                File.WriteAllText(file, "% iteration limit\nintpnt_max_iterations 2\nintpnt_co_tol_dfeas 1e-9\n");
                // The file's limit of 2 replaces the 400 set above, so the next solve stops early
                // again; the line starting with % does not keep the file from loading.
                t.readparamfile(file);
                Assert.Equal(rescode.trm_max_iterations, t.optimize());
                t.putparam("intpnt_max_iterations", "400");
                Assert.Equal(rescode.ok, t.optimize());
                // An unknown name gives err_param_name. A value text that does not parse, and a
                // name passed to the setter of the other type, each throw Error.
                Assert.Equal(rescode.err_param_name, Assert.Throws<Error>(() => t.putnaintparam("no_such_param", 1)).Code);
                Assert.Throws<Error>(() => t.putparam("intpnt_max_iterations", "many"));
                Assert.Throws<Error>(() => t.putnadouparam("intpnt_max_iterations", 1.0));
            }
        }
    }
}
