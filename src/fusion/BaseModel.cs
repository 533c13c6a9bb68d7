/*
 * Holds one native task per model and carries out the model's Task_* requests on it, reshaping
 * fusion-style arguments: n+1 pointer arrays become begin and end arrays, one bound kind becomes
 * per-index key and value arrays, and flat cone member lists are cut into one array per cone. A
 * ModelProgress registered at construction lets either the user's progress callback or
 * Task_break_solve stop a solve. Task_solve clears the break flag, optimizes locally or remotely,
 * then refreshes all three stored solutions.
 */
using System;
using evnerel;

namespace evnerel.fusion {
  /// <summary>
  /// Owns the task of a model and turns the model's Task_* calls into calls on it. After each
  /// solve it reads the task's solutions into Sol_itr, Sol_bas and Sol_itg (null where undefined).
  /// </summary>
  public class BaseModel : IDisposable {
    /// <summary>
    /// Shared by every model in the process, so the Env_* statics change licence settings for all
    /// of them at once.
    /// </summary>
    private static evnerel.Env env = new evnerel.Env();
    private evnerel.Task task;
    /// <summary>
    /// Stored by Task_setCallbackHandler and read by ModelProgress on each call, so replacing it
    /// needs no new registration with the task.
    /// </summary>
    private evnerel.Progress userprogress;
    /// <summary>
    /// volatile so a write from another thread is seen by the next progress read; Task_solve clears
    /// it before each optimize, so a break requested between solves does not stop the next one.
    /// </summary>
    private volatile bool breakflag;

    /// <summary>
    /// Null until the first Task_solve, and null after it for any solution type the task does not
    /// define.
    /// </summary>
    protected internal SolutionStruct Sol_itr, Sol_bas, Sol_itg;

    /// <summary>
    /// Passes each iteration to the user's progress callback and stops when it or BreakSolver asks.
    /// </summary>
    private class ModelProgress : evnerel.Progress {
      private BaseModel m;
      public ModelProgress(BaseModel m) { this.m = m; }
      public override int progress(callbackcode caller) {
        // Returns 1 when the user's callback returns non-zero or the flag is set, else 0; with no
        // user callback and the flag set it returns 1. The user callback is still called even when
        // the flag alone already decides.
        int r = m.userprogress != null ? m.userprogress.progress(caller) : 0;
        return r != 0 || m.breakflag ? 1 : 0;
      }
    }

    private class WriterStream : evnerel.Stream {
      private System.IO.TextWriter w;
      public WriterStream(System.IO.TextWriter w) { this.w = w; }
      /// <summary>
      /// Writes each piece of text as received, adding no newline.
      /// </summary>
      public override void streamCB(string str) { w.Write(str); }
    }

    public BaseModel(string name, string licpath) {
      // The task is built from the static environment, named, and then given the model's progress
      // callback.
      task = new evnerel.Task(env);
      task.puttaskname(name);
      task.putcallbackfunc(new ModelProgress(this));
    }

    public BaseModel(BaseModel m) {
      // The copy's task is built from the other model's task, and a new ModelProgress pointing at
      // this model is registered, so the two models keep separate break flags and user callbacks;
      // the stored solutions start null.
      task = new evnerel.Task(m.task);
      task.putcallbackfunc(new ModelProgress(this));
    }

    public virtual void Dispose() {
      // Disposes only the task; the shared environment stays alive for the other models.
      task.Dispose();
    }

    protected internal static string Env_getversion() { return evnerel.Env.getversion(); }
    protected internal static void Env_putlicensewait(bool wait) { env.putlicensewait(wait); }
    protected internal static void Env_putlicensepath(string path) { env.putlicensepath(path); }
    protected internal static void Env_putlicensecode(int[] code) { env.putlicensecode(code); }

    protected internal evnerel.Task Task_get() { return task; }

    protected internal int Task_numvar() { return task.getnumvar(); }
    protected internal int Task_numcon() { return task.getnumcon(); }
    protected internal int Task_numcone() { return task.getnumcone(); }
    protected internal int Task_numbarvar() { return task.getnumbarvar(); }

    protected internal void Task_append_var(int num) { task.appendvars(num); }
    protected internal void Task_append_con(int num) { task.appendcons(num); }
    protected internal void Task_append_barvar(int dim, int num) {
      // Appends num matrix variables all of size dim, e.g. dim 3 and num 2 give dims [3, 3].
      int[] dims = new int[num];
      for (int i = 0; i < num; ++i) dims[i] = dim;
      task.appendbarvars(dims);
    }
    protected internal void Task_append_zerocones(int num) {
      // Each added cone is a quad cone with no members; later Task_put_* calls overwrite cones by
      // index.
      for (int i = 0; i < num; ++i) task.appendcone(conetype.quad, 0.0, new int[0]);
    }

    private static boundkey[] Keys(int n, boundkey bk) {
      boundkey[] r = new boundkey[n];
      for (int i = 0; i < n; ++i) r[i] = bk;
      return r;
    }

    private static double[] Fill(int n, double v) {
      double[] r = new double[n];
      for (int i = 0; i < n; ++i) r[i] = v;
      return r;
    }

    // A ranged bound with an infinite end is one-sided, and with equal ends fixed.
    private static boundkey[] RangeKeys(double[] lb, double[] ub) {
      boundkey[] r = new boundkey[lb.Length];
      for (int i = 0; i < lb.Length; ++i) {
        // Only -inf counts as a missing lower end and only +inf as a missing upper end; lb [1,
        // -inf, 2, -inf] with ub [5, 4, 2, +inf] gives ra, up, fx, fr.
        bool lo = !double.IsNegativeInfinity(lb[i]), up = !double.IsPositiveInfinity(ub[i]);
        r[i] = lo && up ? (lb[i] == ub[i] ? boundkey.fx : boundkey.ra) : lo ? boundkey.lo : up ? boundkey.up : boundkey.fr;
      }
      return r;
    }

    /// <summary>
    /// A free bound uses the same key and the same two infinities for every index.
    /// </summary>
    protected internal void Task_var_putboundlist_fr(int[] idxs) { task.putvarboundlistconst(idxs, boundkey.fr, double.NegativeInfinity, double.PositiveInfinity); }
    /// <summary>
    /// The lo setter fills upper ends with +inf and the up setter fills lower ends with -inf, so
    /// the unused end is never zero; fx passes rhs as both ends.
    /// </summary>
    protected internal void Task_var_putboundlist_lo(int[] idxs, double[] rhs) { task.putvarboundlist(idxs, Keys(idxs.Length, boundkey.lo), rhs, Fill(idxs.Length, double.PositiveInfinity)); }
    protected internal void Task_var_putboundlist_up(int[] idxs, double[] rhs) { task.putvarboundlist(idxs, Keys(idxs.Length, boundkey.up), Fill(idxs.Length, double.NegativeInfinity), rhs); }
    protected internal void Task_var_putboundlist_fx(int[] idxs, double[] rhs) { task.putvarboundlist(idxs, Keys(idxs.Length, boundkey.fx), rhs, rhs); }
    protected internal void Task_var_putboundlist_ra(int[] idxs, double[] lb, double[] ub) { task.putvarboundlist(idxs, RangeKeys(lb, ub), lb, ub); }
    protected internal void Task_con_putboundlist_fr(int[] idxs) { task.putconboundlistconst(idxs, boundkey.fr, double.NegativeInfinity, double.PositiveInfinity); }
    protected internal void Task_con_putboundlist_lo(int[] idxs, double[] rhs) { task.putconboundlist(idxs, Keys(idxs.Length, boundkey.lo), rhs, Fill(idxs.Length, double.PositiveInfinity)); }
    protected internal void Task_con_putboundlist_up(int[] idxs, double[] rhs) { task.putconboundlist(idxs, Keys(idxs.Length, boundkey.up), Fill(idxs.Length, double.NegativeInfinity), rhs); }
    protected internal void Task_con_putboundlist_fx(int[] idxs, double[] rhs) { task.putconboundlist(idxs, Keys(idxs.Length, boundkey.fx), rhs, rhs); }
    protected internal void Task_con_putboundlist_ra(int[] idxs, double[] lb, double[] ub) { task.putconboundlist(idxs, RangeKeys(lb, ub), lb, ub); }

    private void Task_var_puttype(int[] idxs, variabletype vt) {
      variabletype[] types = new variabletype[idxs.Length];
      for (int i = 0; i < idxs.Length; ++i) types[i] = vt;
      task.putvartypelist(idxs, types);
    }
    protected internal void Task_var_putintlist(int[] idxs) { Task_var_puttype(idxs, variabletype.type_int); }
    protected internal void Task_var_putcontlist(int[] idxs) { Task_var_puttype(idxs, variabletype.type_cont); }

    // Splits ptr (n+1 entries) into the begin and end arrays the task takes.
    private static void Split(long[] ptr, int n, out long[] ptrb, out long[] ptre) {
      ptrb = new long[n];
      ptre = new long[n];
      // Entry i spans ptr[i] up to ptr[i+1], so ptr must hold n+1 entries; ptr [0, 2, 5] with n 2
      // gives begins [0, 2] and ends [2, 5].
      for (int i = 0; i < n; ++i) { ptrb[i] = ptr[i]; ptre[i] = ptr[i + 1]; }
    }

    protected internal void Task_putarowlist(int[] idxs, long[] ptr, int[] subj, double[] val) {
      long[] ptrb, ptre;
      Split(ptr, idxs.Length, out ptrb, out ptre);
      task.putarowlist(idxs, ptrb, ptre, subj, val);
    }
    protected internal void Task_cleararowlist(int[] idxs) {
      // Begin and end both zero give each listed row no entries.
      long[] zeros = new long[idxs.Length];
      task.putarowlist(idxs, zeros, zeros, new int[0], new double[0]);
    }
    protected internal void Task_clearacollist(int[] idxs) {
      long[] zeros = new long[idxs.Length];
      task.putacollist(idxs, zeros, zeros, new int[0], new double[0]);
      // Clearing columns also zeroes their objective coefficients.
      task.putclist(idxs, new double[idxs.Length]);
    }
    /// <summary>
    /// The task call takes the count first, unlike this wrapper.
    /// </summary>
    protected internal void Task_putaijlist(int[] subi, int[] subj, double[] val, long num) { task.putaijlist(num, subi, subj, val); }
    protected internal void Task_putclist(int[] subj, double[] val) { task.putclist(subj, val); }
    protected internal void Task_putobjective(bool maximize, int[] subj, double[] val, double cfix) {
      task.putobjsense(maximize ? objsense.maximize : objsense.minimize);
      // Every linear coefficient is zeroed before putclist so none from an earlier objective
      // survives, and each matrix variable's objective term is then reset to empty, so together
      // with cfix the whole objective is replaced.
      task.putcslice(0, task.getnumvar(), new double[task.getnumvar()]);
      task.putclist(subj, val);
      task.putcfix(cfix);
      for (int j = 0, n = task.getnumbarvar(); j < n; ++j)
        task.putbarcj(j, new long[0], new double[0]);
    }
    protected internal void Task_putobjectivename(string name) { task.putobjname(name); }

    private void Task_put_cones(conetype ct, int[] coneidxs, int conesize, int numcone, int[] members, double[] alpha) {
      // Members form one flat array: cone k takes conesize entries from members[k*conesize], e.g.
      // conesize 3 gives entries 0 to 2 for the first cone and 3 to 5 for the second; a null alpha
      // sends 0.0.
      for (int k = 0; k < numcone; ++k) {
        int[] sub = new int[conesize];
        Array.Copy(members, k * conesize, sub, 0, conesize);
        task.putcone(coneidxs[k], ct, alpha != null ? alpha[k] : 0.0, sub);
      }
    }
    protected internal void Task_put_quadcones(int[] coneidxs, int conesize, int numcone, int[] members) { Task_put_cones(conetype.quad, coneidxs, conesize, numcone, members, null); }
    protected internal void Task_put_rquadcones(int[] coneidxs, int conesize, int numcone, int[] members) { Task_put_cones(conetype.rquad, coneidxs, conesize, numcone, members, null); }
    protected internal void Task_put_pexpcones(int[] coneidxs, int conesize, int numcone, int[] members) { Task_put_cones(conetype.pexp, coneidxs, conesize, numcone, members, null); }
    protected internal void Task_put_dexpcones(int[] coneidxs, int conesize, int numcone, int[] members) { Task_put_cones(conetype.dexp, coneidxs, conesize, numcone, members, null); }
    protected internal void Task_put_ppowcones(int[] coneidxs, int conesize, int numcone, int[] members, double[] alpha) { Task_put_cones(conetype.ppow, coneidxs, conesize, numcone, members, alpha); }
    protected internal void Task_put_dpowcones(int[] coneidxs, int conesize, int numcone, int[] members, double[] alpha) { Task_put_cones(conetype.dpow, coneidxs, conesize, numcone, members, alpha); }
    protected internal void Task_clear_cones(int[] idxs) {
      // A cleared cone becomes an empty quad cone at the same index.
      foreach (int k in idxs) task.putcone(k, conetype.quad, 0.0, new int[0]);
    }
    protected internal void Task_cone_name(int idx, string name) { task.putconename(idx, name); }

    protected internal long[] Task_appendsymmatlist(int[] dim, long[] nz, int[] subi, int[] subj, double[] val) {
      // One index per matrix, filled in by the task call.
      long[] idx = new long[dim.Length];
      task.appendsparsesymmatlist(dim, nz, subi, subj, val, idx);
      return idx;
    }
    protected internal void Task_putbararowlist(int[] subi, long[] ptr, int[] subj, long[] matidx) {
      long[] ptrb, ptre;
      Split(ptr, subi.Length, out ptrb, out ptre);
      // ptr's last entry is the total entry count n; each entry refers to exactly one matrix,
      // listed in matidx, with weight 1.0.
      int n = (int)ptr[subi.Length];
      long[] nummat = new long[n];
      for (int i = 0; i < n; ++i) nummat[i] = 1;
      task.putbararowlist(subi, ptrb, ptre, subj, nummat, matidx, Fill(n, 1.0));
    }
    protected internal void Task_putbaraijlist(int[] subi, int[] subj, long[] matidx) {
      long[] ptrb = new long[subi.Length], ptre = new long[subi.Length];
      // Entry i covers only matidx[i], so each (subi[i], subj[i]) pair is set to exactly one
      // matrix with weight 1.0.
      for (int i = 0; i < subi.Length; ++i) { ptrb[i] = i; ptre[i] = i + 1; }
      task.putbaraijlist(subi, subj, ptrb, ptre, matidx, Fill(subi.Length, 1.0));
    }
    protected internal void Task_putbarc(int[] subj, int[] subk, int[] subl, double[] val) { task.putbarcblocktriplet(subj, subk, subl, val); }

    protected internal void Task_var_name(int idx, string name) { task.putvarname(idx, name); }
    protected internal void Task_format_var_names(int[] nidxs, string format, int[] shape, long[] sp) { task.generatevarnames(nidxs, format, shape, sp); }
    protected internal void Task_format_con_names(int[] nidxs, string format, int[] shape, long[] sp) { task.generateconnames(nidxs, format, shape, sp); }

    protected internal void Task_setCallbackHandler(evnerel.Progress h) { userprogress = h; }
    /// <summary>
    /// The DataCallback goes straight to the task, whereas the user progress callback is reached
    /// through ModelProgress.
    /// </summary>
    protected internal void Task_setDataCallbackHandler(evnerel.DataCallback h) { task.putcallbackfunc(h); }
    /// <summary>
    /// A null writer is passed on as null rather than wrapped.
    /// </summary>
    protected internal void Task_setLogHandler(System.IO.TextWriter h) { task.linkfunctotaskstream(streamtype.log, h != null ? new WriterStream(h) : null); }
    /// <summary>
    /// Only sets the flag; the solve stops at the next progress call, when ModelProgress returns 1.
    /// </summary>
    protected internal void Task_break_solve() { breakflag = true; }
    protected internal void Task_putoptserver_host(string host) { task.putoptserverhost(host); }
    protected internal void Task_write(string filename) { task.writedata(filename); }

    protected internal double Task_get_dinf(string name) {
      dinfitem item;
      // An unknown name throws NameError before the task is asked; the two readers below do the
      // same.
      if (!SolverInfo.getdouinf(name, out item)) throw new NameError("Unknown information item " + name);
      return task.getdouinf(item);
    }
    protected internal int Task_get_iinf(string name) {
      iinfitem item;
      if (!SolverInfo.getintinf(name, out item)) throw new NameError("Unknown information item " + name);
      return task.getintinf(item);
    }
    protected internal long Task_get_liinf(string name) {
      liinfitem item;
      if (!SolverInfo.getlintinf(name, out item)) throw new NameError("Unknown information item " + name);
      return task.getlintinf(item);
    }

    private static soltype Soltype(SolutionType which) {
      // Basic maps to bas, Integer to itg, and any other value to itr.
      return which == SolutionType.Basic ? soltype.bas : which == SolutionType.Integer ? soltype.itg : soltype.itr;
    }

    protected internal void Task_putxx_slice(SolutionType which, int first, int last, double[] xx) { task.putxxslice(Soltype(which), first, last, xx); }

    protected internal void Task_solve(bool remote, string server, string port) {
      breakflag = false;
      // A remote solve goes to server and port; otherwise the local optimizer runs.
      if (remote)
        task.optimizermt(server, port);
      else
        task.optimize();
      // All three solutions are refreshed after every solve, so nothing stored from an earlier
      // solve survives, and an undefined one becomes null.
      Sol_itr = Fetch(soltype.itr);
      Sol_bas = Fetch(soltype.bas);
      Sol_itg = Fetch(soltype.itg);
    }

    // Reads one solution of the task, with its statuses mapped; null if it is not defined.
    private SolutionStruct Fetch(soltype st) {
      if (!task.solutiondef(st))
        return null;
      // Sizes are read after the solve, so the arrays match the task's current problem.
      int n = task.getnumvar(), m = task.getnumcon(), nb = task.getnumbarvar();
      SolutionStruct s = new SolutionStruct();
      s.Xx = new double[n]; s.Slx = new double[n]; s.Sux = new double[n]; s.Snx = new double[n]; s.Yx = new double[n];
      s.Xc = new double[m]; s.Y = new double[m]; s.Slc = new double[m]; s.Suc = new double[m];
      task.getxx(st, s.Xx); task.getslx(st, s.Slx); task.getsux(st, s.Sux); task.getsnx(st, s.Snx);
      task.getxc(st, s.Xc); task.gety(st, s.Y); task.getslc(st, s.Slc); task.getsuc(st, s.Suc);
      // Yx combines the bound duals: slx 2, sux 0.5 and snx 0 give 2 - 0.5 + 0 = 1.5.
      for (int j = 0; j < n; ++j)
        s.Yx[j] = s.Slx[j] - s.Sux[j] + s.Snx[j];
      // barlen sums the stored length of every matrix variable, so Barx and Bars hold them all end
      // to end and stay empty when there are none.
      long barlen = 0;
      for (int j = 0; j < nb; ++j)
        barlen += task.getlenbarvarj(j);
      s.Barx = new double[barlen];
      s.Bars = new double[barlen];
      // The slice reads are skipped when there are no matrix variables.
      if (nb > 0) {
        task.getbarxslice(st, 0, nb, barlen, s.Barx);
        task.getbarsslice(st, 0, nb, barlen, s.Bars);
      }
      s.Pobj = task.getprimalobj(st);
      s.Dobj = task.getdualobj(st);
      solsta sta;
      task.getsolsta(st, out sta);
      // Primal side: optimal or integer_optimal gives Optimal, prim_feas or prim_and_dual_feas
      // gives Feasible, dual_infeas_cer gives Certificate, anything else Unknown.
      s.Pstatus = sta == solsta.optimal || sta == solsta.integer_optimal ? SolutionStatus.Optimal
        : sta == solsta.prim_feas || sta == solsta.prim_and_dual_feas ? SolutionStatus.Feasible
        : sta == solsta.dual_infeas_cer ? SolutionStatus.Certificate : SolutionStatus.Unknown;
      // Dual side is Undefined for the integer solution whatever its status; otherwise optimal
      // gives Optimal, dual_feas or prim_and_dual_feas gives Feasible, prim_infeas_cer gives
      // Certificate, anything else Unknown.
      s.Dstatus = st == soltype.itg ? SolutionStatus.Undefined
        : sta == solsta.optimal ? SolutionStatus.Optimal
        : sta == solsta.dual_feas || sta == solsta.prim_and_dual_feas ? SolutionStatus.Feasible
        : sta == solsta.prim_infeas_cer ? SolutionStatus.Certificate : SolutionStatus.Unknown;
      // Each tested problem status maps to exactly one ProblemStatus; unknown and any untested
      // value give ProblemStatus.Unknown.
      prosta ps = task.getprosta(st);
      s.Probstatus = ps == prosta.prim_and_dual_feas ? ProblemStatus.PrimalAndDualFeasible
        : ps == prosta.prim_feas ? ProblemStatus.PrimalFeasible
        : ps == prosta.dual_feas ? ProblemStatus.DualFeasible
        : ps == prosta.prim_infeas ? ProblemStatus.PrimalInfeasible
        : ps == prosta.dual_infeas ? ProblemStatus.DualInfeasible
        : ps == prosta.prim_and_dual_infeas ? ProblemStatus.PrimalAndDualInfeasible
        : ps == prosta.ill_posed ? ProblemStatus.IllPosed
        : ps == prosta.prim_infeas_or_unbounded ? ProblemStatus.PrimalInfeasibleOrUnbounded : ProblemStatus.Unknown;
      return s;
    }
  }
}
