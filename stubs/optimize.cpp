// Stand-in for the native optimizer library: optimize. It turns the task into the conic form of
// solver.h, solves it (branch and bound over the continuous relaxation where variables are
// integer) and maps the result back to the task's solutions, information items and callbacks.
#include <chrono>
#include <cmath>
#include <cstdio>
#include <functional>
#include <map>
#include <queue>
#include "solver.h"
#include "task.h"

extern "C" void dsyevd_(const char *jobz, const char *uplo, const int *n, double *a, const int *lda, double *w, double *work,
                        const int *lwork, int *iwork, const int *liwork, int *info);

namespace {

const double INF = 1e30;
const double E = 2.718281828459045;

// Where a row of the conic form comes from, so that its dual can be handed back.
enum Origin { VAR_LO, VAR_UP, VAR_FX, CON_LO, CON_UP, CON_FX, CONE, BAR, QCON_UP, QCON_LO, QOBJ };

struct Block {
  Origin origin;
  int index;               // variable, constraint, cone or bar variable
  int row, len;            // first row and number of rows in G (or A for *_FX)
  std::vector<int> sub;    // CONE: member variables
  std::vector<double> M;   // CONE: s = M x_sub, len x len row-major
};

struct Layout {
  int n = 0, nbar0 = 0, tq = -1;   // task variables, first bar column, epigraph column of Q
  std::vector<int> barcol;         // first column of each bar variable
  std::vector<Block> blocks;
};

long long svec_len(int d) { return (long long)d * (d + 1) / 2; }
// Position of (i, j), i >= j, in a lower triangle stored column by column.
long long tri_pos(int d, int i, int j) { return (long long)j * d - (long long)j * (j - 1) / 2 + (i - j); }

// Adds sum_k w_k svec(M_k) to the coefficients of bar variable j.
void add_bar_term(const Task *t, const Layout &L, const BarTerm &bt, int j, double scale, std::vector<double> &row) {
  int d = t->bardim[j];
  for (size_t k = 0; k < bt.mat.size(); ++k) {
    const SymMat &m = t->symmats[bt.mat[k]];
    for (size_t q = 0; q < m.val.size(); ++q) {
      double v = scale * bt.w[k] * m.val[q] * (m.subi[q] == m.subj[q] ? 1.0 : std::sqrt(2.0));
      row[L.barcol[j] + tri_pos(d, m.subi[q], m.subj[q])] += v;
    }
  }
}

// The factor L of a symmetric matrix Q = L L' (columns with positive eigenvalues only), or false
// if Q has a clearly negative eigenvalue.
bool psd_factor(const QMap &q, int n, std::vector<std::vector<double>> &cols) {
  cols.clear();
  std::map<int, int> idx;
  for (auto &e : q) { idx.emplace(e.first.first, 0); idx.emplace(e.first.second, 0); }
  int k = 0;
  for (auto &e : idx) e.second = k++;
  std::vector<double> a((size_t)k * k, 0.0), w(k);
  for (auto &e : q) {
    int i = idx[e.first.first], j = idx[e.first.second];
    a[(size_t)i * k + j] = e.second; a[(size_t)j * k + i] = e.second;
  }
  if (k == 0) return true;
  int lwork = 1 + 6 * k + 2 * k * k, liwork = 3 + 5 * k, info = 0;
  std::vector<double> work(lwork);
  std::vector<int> iwork(liwork);
  dsyevd_("V", "L", &k, a.data(), &k, w.data(), work.data(), &lwork, iwork.data(), &liwork, &info);
  double big = 0;
  for (double v : w) big = std::max(big, std::fabs(v));
  for (int c = 0; c < k; ++c) {
    if (w[c] < -1e-9 * std::max(1.0, big)) return false;
    if (w[c] <= 1e-12 * std::max(1.0, big)) continue;
    std::vector<double> col(n, 0.0);
    for (auto &e : idx) col[e.first] = a[(size_t)c * k + e.second] * std::sqrt(w[c]);
    cols.push_back(col);
  }
  return true;
}

double quad_value(const QMap &q, const std::vector<double> &x) {
  double v = 0;
  for (auto &e : q) v += (e.first.first == e.first.second ? 0.5 : 1.0) * e.second * x[e.first.first] * x[e.first.second];
  return v;
}

// Builds the conic form of the task with variable bounds lo/up.
struct Builder {
  const Task *t;
  ConicProblem P;
  Layout L;
  std::string error;

  void add_row(bool eq, const std::vector<double> &g, double h) {
    if (eq) { P.A.insert(P.A.end(), g.begin(), g.end()); P.b.push_back(h); ++P.p; }
    else { for (double v : g) P.G.push_back(-v); P.h.push_back(h); ++P.m; }
  }

  // A block of cone rows s = M r(x), where r(x) = rows[k]' x + consts[k].
  void add_cone(int kind, double alpha, const std::vector<std::vector<double>> &rows, const std::vector<double> &consts,
                const std::vector<double> &M, Block b) {
    int d = (int)rows.size();
    b.row = P.m; b.len = d; b.M = M;
    for (int i = 0; i < d; ++i) {
      std::vector<double> g(P.n, 0.0);
      double h = 0;
      for (int k = 0; k < d; ++k) {
        double mik = M.empty() ? (i == k) : M[(size_t)i * d + k];
        if (mik == 0) continue;
        for (int j = 0; j < P.n; ++j) g[j] += mik * rows[k][j];
        h += mik * consts[k];
      }
      add_row(false, g, h);
    }
    P.cones.push_back(ConeBlock{kind, kind == CONE_PSD ? (int)std::lround((std::sqrt(8.0 * d + 1) - 1) / 2) : d, alpha});
    L.blocks.push_back(b);
  }

  void add_bound(bool eq, Origin o, int index, const std::vector<double> &g, double h) {
    L.blocks.push_back(Block{o, index, eq ? P.p : P.m, 1, {}, {}});
    if (!eq) P.cones.push_back(ConeBlock{CONE_NONNEG, 1, 0});
    add_row(eq, g, h);
  }

  // r(x) = -a'x + u, the rotated-cone rows (r, 1, L'x) for a'x + x'Qx/2 <= u.
  void add_quad(Origin o, int index, const std::vector<double> &a, double u, const std::vector<std::vector<double>> &cols) {
    std::vector<std::vector<double>> rows;
    std::vector<double> consts;
    std::vector<double> r(P.n, 0.0);
    for (int j = 0; j < P.n; ++j) r[j] = -a[j];
    rows.push_back(r); consts.push_back(u);
    rows.push_back(std::vector<double>(P.n, 0.0)); consts.push_back(1.0);
    for (auto &c : cols) { std::vector<double> w(P.n, 0.0); std::copy(c.begin(), c.end(), w.begin()); rows.push_back(w); consts.push_back(0.0); }
    add_cone(CONE_QUAD, 0, rows, consts, rotation((int)rows.size()), Block{o, index, 0, 0, {}, {}});
  }

  // Maps 2 p q >= |w|^2 to the quadratic cone.
  static std::vector<double> rotation(int d) {
    std::vector<double> M((size_t)d * d, 0.0);
    double s = 1 / std::sqrt(2.0);
    M[0] = s; M[1] = s; M[d] = s; M[d + 1] = -s;
    for (int i = 2; i < d; ++i) M[(size_t)i * d + i] = 1;
    return M;
  }

  bool build(const std::vector<double> &lo, const std::vector<double> &up, double sign) {
    int n = t->numvar;
    L.n = n;
    bool hasq = !t->qobj.empty();
    L.tq = hasq ? n : -1;
    L.nbar0 = n + (hasq ? 1 : 0);
    int col = L.nbar0;
    for (int d : t->bardim) { L.barcol.push_back(col); col += (int)svec_len(d); }
    P.n = col;
    P.c.assign(P.n, 0.0);
    for (int j = 0; j < n; ++j) P.c[j] = sign * t->c[j];
    for (auto &e : t->barc) add_bar_term(t, L, e.second, e.first, sign, P.c);
    // Variable bounds.
    for (int j = 0; j < n; ++j) {
      std::vector<double> g(P.n, 0.0);
      g[j] = 1;
      if (lo[j] == up[j]) add_bound(true, VAR_FX, j, g, lo[j]);
      else {
        if (lo[j] > -INF) add_bound(false, VAR_LO, j, g, -lo[j]);
        if (up[j] < INF) { std::vector<double> gu(P.n, 0.0); gu[j] = -1; add_bound(false, VAR_UP, j, gu, up[j]); }
      }
    }
    // Rows: linear with bar terms, or convex quadratic.
    for (int i = 0; i < t->numcon; ++i) {
      std::vector<double> a(P.n, 0.0);
      for (auto &e : t->arows[i]) a[e.first] = e.second;
      for (auto &e : t->bara) if (e.first.first == i) add_bar_term(t, L, e.second, e.first.second, 1.0, a);
      int bk = t->bkc[i];
      double l = t->blc[i], u = t->buc[i];
      bool haslo = (bk == BOUNDKEY_LO || bk == BOUNDKEY_FX || bk == BOUNDKEY_RA) && l > -INF;
      bool hasup = (bk == BOUNDKEY_UP || bk == BOUNDKEY_FX || bk == BOUNDKEY_RA) && u < INF;
      if (!t->qcon[i].empty() && (haslo || hasup)) {
        std::vector<std::vector<double>> cols;
        QMap q = t->qcon[i];
        if (haslo && !hasup) for (auto &e : q) e.second = -e.second;
        if ((haslo && hasup) || !psd_factor(q, n, cols)) { error = "Quadratic constraint " + std::to_string(i) + " is not convex"; return false; }
        if (hasup) add_quad(QCON_UP, i, a, u, cols);
        else { for (double &v : a) v = -v; add_quad(QCON_LO, i, a, -l, cols); }
        continue;
      }
      if (bk == BOUNDKEY_FX || (bk == BOUNDKEY_RA && l == u)) { add_bound(true, CON_FX, i, a, l); continue; }
      std::vector<double> na(a);
      for (double &v : na) v = -v;
      if (haslo) add_bound(false, CON_LO, i, a, -l);
      if (hasup) add_bound(false, CON_UP, i, na, u);
    }
    // Cones on variables.
    for (size_t k = 0; k < t->cones.size(); ++k) {
      const Cone &cn = t->cones[k];
      int d = (int)cn.sub.size();
      if (d == 0) continue;
      std::vector<std::vector<double>> rows(d, std::vector<double>(P.n, 0.0));
      for (int i = 0; i < d; ++i) rows[i][cn.sub[i]] = 1;
      std::vector<double> consts(d, 0.0), M;
      Block b{CONE, (int)k, 0, 0, cn.sub, {}};
      bool pow = cn.type == CONETYPE_PPOW || cn.type == CONETYPE_DPOW, exp = cn.type == CONETYPE_PEXP || cn.type == CONETYPE_DEXP;
      if ((exp && d != 3) || (pow && (d < 2 || !(cn.par > 0 && cn.par < 1))) || (cn.type == CONETYPE_RQUAD && d < 2)) {
        error = "Cone " + std::to_string(k) + " has a wrong size or parameter";
        return false;
      }
      if (cn.type == CONETYPE_DEXP || cn.type == CONETYPE_DPOW) {
        M.assign((size_t)d * d, 0.0);
        if (exp) { M[0] = E; M[1 * 3 + 2] = -1; M[2 * 3 + 1] = -1; }
        else { M[0] = 1 / cn.par; M[d + 1] = 1 / (1 - cn.par); for (int i = 2; i < d; ++i) M[(size_t)i * d + i] = 1; }
      }
      if (cn.type == CONETYPE_RQUAD) M = rotation(d);
      if (exp) add_cone(CONE_EXP, 0, rows, consts, M, b);
      else if (pow && d > 2) add_cone(CONE_POW, cn.par, rows, consts, M, b);
      else if (pow || d == 1 || (cn.type == CONETYPE_RQUAD && d == 2)) {
        // A cone without a right-hand side only keeps its leading members non-negative.
        for (int i = 0; i < d; ++i) {
          std::vector<std::vector<double>> r1{rows[i]};
          std::vector<double> m1;
          if (!M.empty()) m1 = {M[(size_t)i * d + i]};
          Block bi{CONE, (int)k, 0, 0, {cn.sub[i]}, {}};
          add_cone(CONE_NONNEG, 0, r1, {0.0}, m1, bi);
        }
      } else add_cone(CONE_QUAD, 0, rows, consts, M, b);
    }
    // Semidefinite variables.
    for (size_t j = 0; j < t->bardim.size(); ++j) {
      int d = (int)svec_len(t->bardim[j]);
      std::vector<std::vector<double>> rows(d, std::vector<double>(P.n, 0.0));
      for (int i = 0; i < d; ++i) rows[i][L.barcol[j] + i] = 1;
      add_cone(CONE_PSD, 0, rows, std::vector<double>(d, 0.0), {}, Block{BAR, (int)j, 0, 0, {}, {}});
    }
    // Quadratic objective through its epigraph.
    if (hasq) {
      QMap q = t->qobj;
      for (auto &e : q) e.second *= sign;
      std::vector<std::vector<double>> cols;
      if (!psd_factor(q, n, cols)) { error = "The quadratic objective is not convex"; return false; }
      P.c[L.tq] = 1;
      std::vector<double> a(P.n, 0.0);
      a[L.tq] = -1;
      add_quad(QOBJ, 0, a, 0.0, cols);
    }
    return true;
  }
};

struct Run {
  Task *t;
  std::vector<double> lo, up, clo, cup;
  double sign = 1;
  int iterations = 0, relaxations = 0, branches = 0, intsols = 0;
  bool stopped = false;

  void fill_info(int iter, double pobj, double dobj) {
    t->iinf[IINFITEM_INTPNT_ITER] = iter;
    t->dinf[DINFITEM_INTPNT_PRIMAL_OBJ] = pobj;
    t->dinf[DINFITEM_INTPNT_DUAL_OBJ] = dobj;
    t->iinf[IINFITEM_MIO_NUM_RELAX] = relaxations;
    t->iinf[IINFITEM_MIO_NUM_BRANCH] = branches;
    t->iinf[IINFITEM_MIO_NUM_INT_SOLUTIONS] = intsols;
  }

  // Solves the continuous problem with variable bounds lo/up into s. Returns a rescode.
  int relax(const std::vector<double> &lo, const std::vector<double> &up, Solution &s, int &status, int &trm) {
    Builder B{t, {}, {}, {}};
    if (!B.build(lo, up, sign)) return task_error(t, RESCODE_ERR_INV_PROBLEM, B.error);
    ConicSettings set;
    set.max_iter = t->par.ipar[IPARAM_INTPNT_MAX_ITERATIONS];
    set.tol_pfeas = t->par.dpar[DPARAM_INTPNT_CO_TOL_PFEAS];
    set.tol_dfeas = t->par.dpar[DPARAM_INTPNT_CO_TOL_DFEAS];
    set.tol_rgap = t->par.dpar[DPARAM_INTPNT_CO_TOL_REL_GAP];
    set.tol_infeas = t->par.dpar[DPARAM_INTPNT_CO_TOL_INFEAS];
    int base = iterations;
    set.callback = [&](int iter, double pobj, double dobj, double) {
      fill_info(iter, sign * pobj + t->cfix, sign * dobj + t->cfix);
      t->liinf[LIINFITEM_MIO_INTPNT_ITER] = base + iter;
      if (!t->cbfunc) return 0;
      return t->cbfunc(t, t->cbhandle, CALLBACKCODE_INTPNT, t->dinf, t->iinf, t->liinf);
    };
    if (t->par.ipar[IPARAM_LOG] > 0) set.log = [&](const std::string &line) { task_log(t, line); };
    ConicResult R;
    conic_solve(B.P, set, R);
    ++relaxations;
    iterations += R.iterations;
    status = R.status;
    trm = R.status == CONIC_USER_BREAK ? RESCODE_TRM_USER_CALLBACK
        : R.status == CONIC_UNKNOWN ? (R.iterations >= set.max_iter ? RESCODE_TRM_MAX_ITERATIONS : RESCODE_TRM_STALL) : RESCODE_OK;
    to_solution(B, R, s);
    return RESCODE_OK;
  }

  void to_solution(const Builder &B, const ConicResult &R, Solution &s) {
    int n = t->numvar;
    s = Solution();
    sol_fit(t, s);
    s.defined = true;
    bool cert = R.status == CONIC_PRIMAL_INFEASIBLE;
    double ds = cert ? 1.0 : sign;  // duals of a maximization change sign; a certificate does not
    std::vector<double> x(R.x), z(R.z), y(R.y);
    x.resize(B.P.n, 0.0); z.resize(B.P.m, 0.0); y.resize(B.P.p, 0.0);
    for (int j = 0; j < n; ++j) s.xx[j] = x[j];
    for (size_t j = 0; j < t->bardim.size(); ++j) {
      int d = t->bardim[j];
      for (int c = 0; c < d; ++c)
        for (int r = c; r < d; ++r) s.barx[j][tri_pos(d, r, c)] = x[B.L.barcol[j] + tri_pos(d, r, c)] * (r == c ? 1 : 1 / std::sqrt(2.0));
    }
    for (const Block &b : B.L.blocks) {
      double v = b.origin == VAR_FX || b.origin == CON_FX ? -y[b.row] : z[b.row];
      switch (b.origin) {
        case VAR_LO: s.slx[b.index] += v; break;
        case VAR_UP: s.sux[b.index] += v; break;
        case CON_LO: s.slc[b.index] += v; break;
        case CON_UP: s.suc[b.index] += v; break;
        case VAR_FX: s.slx[b.index] += std::max(v, 0.0); s.sux[b.index] += std::max(-v, 0.0); break;
        case CON_FX: s.slc[b.index] += std::max(v, 0.0); s.suc[b.index] += std::max(-v, 0.0); break;
        case CONE:
          for (int k = 0; k < b.len; ++k)
            for (int i = 0; i < b.len; ++i) s.snx[b.sub[k]] += (b.M.empty() ? (i == k) : b.M[(size_t)i * b.len + k]) * z[b.row + i];
          break;
        case QCON_UP: case QCON_LO: {
          double zr = (z[b.row] + z[b.row + 1]) / std::sqrt(2.0);
          (b.origin == QCON_UP ? s.suc : s.slc)[b.index] += zr;
          break;
        }
        case BAR: {
          int d = t->bardim[b.index];
          for (int c = 0; c < d; ++c)
            for (int r = c; r < d; ++r) s.bars[b.index][tri_pos(d, r, c)] = z[b.row + tri_pos(d, r, c)] * (r == c ? 1 : 1 / std::sqrt(2.0));
          break;
        }
        case QOBJ: break;
      }
    }
    for (int i = 0; i < t->numcon; ++i) { s.slc[i] *= ds; s.suc[i] *= ds; s.y[i] = s.slc[i] - s.suc[i]; }
    for (int j = 0; j < n; ++j) { s.slx[j] *= ds; s.sux[j] *= ds; s.snx[j] *= ds; }
    for (auto &bs : s.bars) for (double &v : bs) v *= ds;
    row_activity(s);
    s.pobj = sign * R.pobj + t->cfix;
    s.dobj = sign * R.dobj + t->cfix;
    if (cert) { s.pobj = 0; s.dobj = -R.dobj; }
    switch (R.status) {
      case CONIC_OPTIMAL: s.prosta = PROSTA_PRIM_AND_DUAL_FEAS; s.solsta = SOLSTA_OPTIMAL; break;
      case CONIC_PRIMAL_INFEASIBLE: s.prosta = PROSTA_PRIM_INFEAS; s.solsta = SOLSTA_PRIM_INFEAS_CER; break;
      case CONIC_DUAL_INFEASIBLE: s.prosta = PROSTA_DUAL_INFEAS; s.solsta = SOLSTA_DUAL_INFEAS_CER; s.pobj = sign * -1.0; s.dobj = 0; break;
      default: s.prosta = PROSTA_UNKNOWN; s.solsta = SOLSTA_UNKNOWN;
    }
  }

  // xc = A x + bar terms + quadratic terms, and the objective at xx.
  void row_activity(Solution &s) {
    for (int i = 0; i < t->numcon; ++i) {
      double v = 0;
      for (auto &e : t->arows[i]) v += e.second * s.xx[e.first];
      v += quad_value(t->qcon[i], s.xx);
      s.xc[i] = v;
    }
    for (auto &e : t->bara) {
      for (size_t k = 0; k < e.second.mat.size(); ++k) {
        const SymMat &m = t->symmats[e.second.mat[k]];
        int d = m.dim;
        for (size_t q = 0; q < m.val.size(); ++q)
          s.xc[e.first.first] += e.second.w[k] * m.val[q] * (m.subi[q] == m.subj[q] ? 1 : 2) * s.barx[e.first.second][tri_pos(d, m.subi[q], m.subj[q])];
      }
    }
  }

  // Branch and bound over the integer variables; the integer solution goes into s.
  int branch_and_bound(const std::vector<double> &start, bool hasstart, Solution &s, int &trm) {
    double tol = t->par.dpar[DPARAM_MIO_TOL_ABS_RELAX_INT], best = INF, bound = -INF;
    bool found = false, unbounded = false;
    Solution inc;
    struct Node { double bound; std::vector<double> lo, up; bool operator<(const Node &o) const { return bound > o.bound; } };
    std::priority_queue<Node> open;
    auto try_node = [&](const std::vector<double> &l, const std::vector<double> &u, bool push) -> int {
      Solution r;
      int status, ntrm;
      int res = relax(l, u, r, status, ntrm);
      if (res != RESCODE_OK) return res;
      if (ntrm == RESCODE_TRM_USER_CALLBACK) { stopped = true; trm = ntrm; return RESCODE_OK; }
      if (status == CONIC_DUAL_INFEASIBLE) { unbounded = true; return RESCODE_OK; }
      if (status != CONIC_OPTIMAL) return RESCODE_OK;
      double obj = sign * (r.pobj - t->cfix);
      if (obj >= best - 1e-9 * std::max(1.0, std::fabs(best))) return RESCODE_OK;
      int jbest = -1;
      double frac = tol;
      for (int j = 0; j < t->numvar; ++j) {
        if (t->vartype[j] != VARIABLETYPE_TYPE_INT) continue;
        double f = std::fabs(r.xx[j] - std::round(r.xx[j]));
        if (f > frac) { frac = f; jbest = j; }
      }
      if (jbest < 0) {
        for (int j = 0; j < t->numvar; ++j) if (t->vartype[j] == VARIABLETYPE_TYPE_INT) r.xx[j] = std::round(r.xx[j]);
        row_activity(r);
        best = obj; inc = r; found = true; ++intsols;
        t->dinf[DINFITEM_MIO_OBJ_INT] = r.pobj;
      } else if (push) {
        Node a{obj, l, u}, b{obj, l, u};
        a.up[jbest] = std::floor(r.xx[jbest]);
        b.lo[jbest] = std::ceil(r.xx[jbest]);
        open.push(a); open.push(b);
      }
      return RESCODE_OK;
    };
    if (hasstart) {
      // The start fixes the integer variables; a feasible completion is the first incumbent.
      std::vector<double> l(lo), u(up);
      for (int j = 0; j < t->numvar; ++j)
        if (t->vartype[j] == VARIABLETYPE_TYPE_INT) l[j] = u[j] = std::round(start[j]);
      int res = try_node(l, u, false);
      if (res != RESCODE_OK || stopped) return res;
    }
    int res = try_node(lo, up, true);
    if (res != RESCODE_OK) return res;
    while (!open.empty() && !stopped && !unbounded && branches < t->par.ipar[IPARAM_MIO_MAX_NUM_BRANCHES]) {
      Node nd = open.top();
      open.pop();
      if (nd.bound >= best - 1e-9 * std::max(1.0, std::fabs(best))) continue;
      ++branches;
      res = try_node(nd.lo, nd.up, true);
      if (res != RESCODE_OK) return res;
    }
    bound = open.empty() || !found ? best : open.top().bound;
    t->dinf[DINFITEM_MIO_OBJ_BOUND] = found ? sign * bound + t->cfix : 0;
    s = found ? inc : Solution();
    sol_fit(t, s);
    s.defined = true;
    for (auto *v : {&s.y, &s.slc, &s.suc, &s.slx, &s.sux, &s.snx}) std::fill(v->begin(), v->end(), 0.0);
    for (auto &b : s.bars) std::fill(b.begin(), b.end(), 0.0);
    s.dobj = 0;
    if (found) { s.prosta = PROSTA_PRIM_FEAS; s.solsta = open.empty() ? SOLSTA_INTEGER_OPTIMAL : SOLSTA_PRIM_FEAS; }
    else { s.prosta = unbounded ? PROSTA_DUAL_INFEAS : stopped || !open.empty() ? PROSTA_UNKNOWN : PROSTA_PRIM_INFEAS; s.solsta = SOLSTA_UNKNOWN; }
    if (!stopped && !found && !open.empty()) trm = RESCODE_TRM_MAX_ITERATIONS;
    return RESCODE_OK;
  }
};

void bounds_of(const std::vector<int> &bk, const std::vector<double> &bl, const std::vector<double> &bu, std::vector<double> &lo, std::vector<double> &up) {
  lo.assign(bk.size(), -INF); up.assign(bk.size(), INF);
  for (size_t j = 0; j < bk.size(); ++j) {
    if (bk[j] == BOUNDKEY_LO || bk[j] == BOUNDKEY_FX || bk[j] == BOUNDKEY_RA) lo[j] = std::max(bl[j], -INF);
    if (bk[j] == BOUNDKEY_UP || bk[j] == BOUNDKEY_RA) up[j] = std::min(bu[j], INF);
    if (bk[j] == BOUNDKEY_FX) up[j] = lo[j];
  }
}

} // namespace

int task_optimize(Task *t, int *trm) {
  auto t0 = std::chrono::steady_clock::now();
  *trm = RESCODE_OK;
  Solution &itg = t->sol[SOLTYPE_ITG];
  bool hasstart = itg.defined;
  sol_fit(t, itg);
  std::vector<double> start = itg.xx;
  for (Solution &s : t->sol) s = Solution();
  std::fill(t->dinf, t->dinf + NUM_DINFITEM, 0.0);
  std::fill(t->iinf, t->iinf + NUM_IINFITEM, 0);
  std::fill(t->liinf, t->liinf + NUM_LIINFITEM, 0LL);
  Run run{t};
  run.sign = t->sense == OBJSENSE_MAXIMIZE ? -1.0 : 1.0;
  bounds_of(t->bkx, t->blx, t->bux, run.lo, run.up);
  bool integer = false;
  for (int v : t->vartype) integer = integer || v == VARIABLETYPE_TYPE_INT;
  task_log(t, "Interior-point optimizer (stand-in): " + std::to_string(t->numvar) + " variables, " + std::to_string(t->numcon) +
              " constraints, " + std::to_string(t->cones.size()) + " cones, " + std::to_string(t->bardim.size()) + " semidefinite variables");
  int res;
  if (integer) {
    res = run.branch_and_bound(start, hasstart, t->sol[SOLTYPE_ITG], *trm);
  } else {
    int status;
    res = run.relax(run.lo, run.up, t->sol[SOLTYPE_ITR], status, *trm);
  }
  if (res != RESCODE_OK) { for (Solution &s : t->sol) s = Solution(); return res; }
  double secs = std::chrono::duration<double>(std::chrono::steady_clock::now() - t0).count();
  run.fill_info(t->iinf[IINFITEM_INTPNT_ITER], t->dinf[DINFITEM_INTPNT_PRIMAL_OBJ], t->dinf[DINFITEM_INTPNT_DUAL_OBJ]);
  t->dinf[DINFITEM_OPTIMIZER_TIME] = secs;
  t->dinf[DINFITEM_INTPNT_TIME] = secs;
  t->iinf[IINFITEM_OPT_NUMVAR] = t->numvar;
  t->iinf[IINFITEM_OPT_NUMCON] = t->numcon;
  t->liinf[LIINFITEM_MIO_INTPNT_ITER] = integer ? run.iterations : 0;
  if (integer) {
    Solution &s = t->sol[SOLTYPE_ITG];
    t->dinf[DINFITEM_SOL_ITG_PRIMAL_OBJ] = s.pobj;
    t->iinf[IINFITEM_SOL_ITG_PROSTA] = s.prosta;
    t->iinf[IINFITEM_SOL_ITG_SOLSTA] = s.solsta;
  } else {
    Solution &s = t->sol[SOLTYPE_ITR];
    t->dinf[DINFITEM_SOL_ITR_PRIMAL_OBJ] = s.pobj;
    t->dinf[DINFITEM_SOL_ITR_DUAL_OBJ] = s.dobj;
    t->iinf[IINFITEM_SOL_ITR_PROSTA] = s.prosta;
    t->iinf[IINFITEM_SOL_ITR_SOLSTA] = s.solsta;
  }
  task_log(t, "Optimizer terminated after " + std::to_string(run.iterations) + " iterations");
  return RESCODE_OK;
}
