// Stand-in for the native optimizer library: tasks, their data, parameters and solutions.
// Each function keeps what it is handed on the task and gives it back on get.
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <sstream>
#include "task.h"

int task_error(Task *t, int code, const std::string &msg) {
  t->lastres = code;
  t->lasterr = msg;
  return code;
}

void task_log(Task *t, const std::string &line) {
  if (t->strmfunc[STREAMTYPE_LOG]) t->strmfunc[STREAMTYPE_LOG](t->strmhandle[STREAMTYPE_LOG], (line + "\n").c_str());
}

void sol_fit(Task *t, Solution &s) {
  int n = t->numvar, m = t->numcon, k = (int)t->cones.size();
  s.skc.resize(m, STAKEY_UNK); s.skx.resize(n, STAKEY_UNK); s.skn.resize(k, STAKEY_UNK);
  for (auto *v : {&s.xc, &s.y, &s.slc, &s.suc}) v->resize(m, 0.0);
  for (auto *v : {&s.xx, &s.slx, &s.sux, &s.snx}) v->resize(n, 0.0);
  s.barx.resize(t->bardim.size()); s.bars.resize(t->bardim.size());
  for (size_t j = 0; j < t->bardim.size(); ++j) {
    size_t len = (size_t)t->bardim[j] * (t->bardim[j] + 1) / 2;
    s.barx[j].resize(len, 0.0); s.bars[j].resize(len, 0.0);
  }
}

#define CHECK(cond, code, msg) do { if (!(cond)) return task_error(t, code, msg); } while (0)
#define CHECK_VAR(j) CHECK((j) >= 0 && (j) < t->numvar, RESCODE_ERR_INDEX, "Variable index " + std::to_string(j) + " is out of range")
#define CHECK_CON(i) CHECK((i) >= 0 && (i) < t->numcon, RESCODE_ERR_INDEX, "Constraint index " + std::to_string(i) + " is out of range")
#define CHECK_SOL(w) CHECK((w) >= 0 && (w) < 3, RESCODE_ERR_INDEX, "Invalid solution type")
#define CHECK_DEF(w) CHECK((w) >= 0 && (w) < 3 && t->sol[w].defined, RESCODE_ERR_NO_SOLUTION, "Solution is not defined")

// ---------------------------------------------------------------- tasks
API int MSK_XX_maketask(Env *env, int maxnumcon, int maxnumvar, Task **task) {
  Task *t = new Task();
  t->env = env; t->maxnumcon = maxnumcon; t->maxnumvar = maxnumvar;
  *task = t;
  return RESCODE_OK;
}

API int MSK_XX_deletetask(Task **task) {
  delete *task;
  *task = nullptr;
  return RESCODE_OK;
}

API int MSK_XX_clonetask(Task *task, Task **clone) {
  Task *t = new Task(*task);
  t->cbfunc = nullptr; t->cbhandle = nullptr;
  for (int i = 0; i <= STREAMTYPE_LOG; ++i) { t->strmfunc[i] = nullptr; t->strmhandle[i] = nullptr; }
  *clone = t;
  return RESCODE_OK;
}

API int MSK_XX_getlasterror64(Task *t, int *lastres, uint64_t maxlen, uint64_t *msglen, char *msg) {
  *lastres = t->lastres;
  *msglen = t->lasterr.size();
  if (msg && maxlen > 0) {
    size_t n = std::min<size_t>(maxlen - 1, t->lasterr.size());
    memcpy(msg, t->lasterr.data(), n);
    msg[n] = 0;
  }
  return RESCODE_OK;
}

// ---------------------------------------------------------------- problem data
API int MSK_XX_appendvars(Task *t, int num) {
  t->numvar += num;
  t->bkx.resize(t->numvar, BOUNDKEY_FX); t->blx.resize(t->numvar, 0.0); t->bux.resize(t->numvar, 0.0);
  t->c.resize(t->numvar, 0.0); t->vartype.resize(t->numvar, VARIABLETYPE_TYPE_CONT); t->varnames.resize(t->numvar);
  return RESCODE_OK;
}

API int MSK_XX_appendcons(Task *t, int num) {
  t->numcon += num;
  t->bkc.resize(t->numcon, BOUNDKEY_FR); t->blc.resize(t->numcon, -INFINITY); t->buc.resize(t->numcon, INFINITY);
  t->arows.resize(t->numcon); t->qcon.resize(t->numcon); t->connames.resize(t->numcon);
  return RESCODE_OK;
}

API int MSK_XX_appendbarvars(Task *t, int num, const int *dim) {
  for (int k = 0; k < num; ++k) CHECK(dim[k] > 0, RESCODE_ERR_DATA, "Invalid dimension of a semidefinite variable");
  for (int k = 0; k < num; ++k) t->bardim.push_back(dim[k]);
  return RESCODE_OK;
}

static int put_cone(Task *t, Cone &k, int ct, double conepar, int nummem, const int *submem) {
  for (int i = 0; i < nummem; ++i) CHECK_VAR(submem[i]);
  CHECK(ct >= CONETYPE_QUAD && ct <= CONETYPE_DPOW, RESCODE_ERR_DATA, "Invalid cone type");
  k.type = ct; k.par = conepar; k.sub.assign(submem, submem + nummem);
  return RESCODE_OK;
}

API int MSK_XX_appendcone(Task *t, int ct, double conepar, int nummem, const int *submem) {
  Cone k;
  int r = put_cone(t, k, ct, conepar, nummem, submem);
  if (r == RESCODE_OK) { t->cones.push_back(k); t->conenames.emplace_back(); }
  return r;
}

API int MSK_XX_putcone(Task *t, int k, int ct, double conepar, int nummem, const int *submem) {
  CHECK(k >= 0 && k < (int)t->cones.size(), RESCODE_ERR_INDEX, "Cone index " + std::to_string(k) + " is out of range");
  return put_cone(t, t->cones[k], ct, conepar, nummem, submem);
}

API int MSK_XX_getnumvar(Task *t, int *n) { *n = t->numvar; return RESCODE_OK; }
API int MSK_XX_getnumcon(Task *t, int *n) { *n = t->numcon; return RESCODE_OK; }
API int MSK_XX_getnumcone(Task *t, int *n) { *n = (int)t->cones.size(); return RESCODE_OK; }
API int MSK_XX_getnumbarvar(Task *t, int *n) { *n = (int)t->bardim.size(); return RESCODE_OK; }

API int MSK_XX_getlenbarvarj(Task *t, int j, long long *len) {
  CHECK(j >= 0 && j < (int)t->bardim.size(), RESCODE_ERR_INDEX, "Semidefinite variable index is out of range");
  *len = (long long)t->bardim[j] * (t->bardim[j] + 1) / 2;
  return RESCODE_OK;
}

API int MSK_XX_putvarboundlist(Task *t, int num, const int *sub, const int *bk, const double *bl, const double *bu) {
  for (int k = 0; k < num; ++k) CHECK_VAR(sub[k]);
  for (int k = 0; k < num; ++k) { t->bkx[sub[k]] = bk[k]; t->blx[sub[k]] = bl[k]; t->bux[sub[k]] = bu[k]; }
  return RESCODE_OK;
}

API int MSK_XX_putvarboundlistconst(Task *t, int num, const int *sub, int bk, double bl, double bu) {
  for (int k = 0; k < num; ++k) CHECK_VAR(sub[k]);
  for (int k = 0; k < num; ++k) { t->bkx[sub[k]] = bk; t->blx[sub[k]] = bl; t->bux[sub[k]] = bu; }
  return RESCODE_OK;
}

API int MSK_XX_putconboundlist(Task *t, int num, const int *sub, const int *bk, const double *bl, const double *bu) {
  for (int k = 0; k < num; ++k) CHECK_CON(sub[k]);
  for (int k = 0; k < num; ++k) { t->bkc[sub[k]] = bk[k]; t->blc[sub[k]] = bl[k]; t->buc[sub[k]] = bu[k]; }
  return RESCODE_OK;
}

API int MSK_XX_putconboundlistconst(Task *t, int num, const int *sub, int bk, double bl, double bu) {
  for (int k = 0; k < num; ++k) CHECK_CON(sub[k]);
  for (int k = 0; k < num; ++k) { t->bkc[sub[k]] = bk; t->blc[sub[k]] = bl; t->buc[sub[k]] = bu; }
  return RESCODE_OK;
}

API int MSK_XX_putarowlist64(Task *t, int num, const int *sub, const long long *ptrb, const long long *ptre, const int *asub, const double *aval) {
  for (int k = 0; k < num; ++k) {
    CHECK_CON(sub[k]);
    for (long long p = ptrb[k]; p < ptre[k]; ++p) CHECK_VAR(asub[p]);
  }
  for (int k = 0; k < num; ++k) {
    auto &row = t->arows[sub[k]];
    row.clear();
    for (long long p = ptrb[k]; p < ptre[k]; ++p) if (aval[p] != 0.0) row[asub[p]] += aval[p];
  }
  return RESCODE_OK;
}

API int MSK_XX_putacollist64(Task *t, int num, const int *sub, const long long *ptrb, const long long *ptre, const int *asub, const double *aval) {
  for (int k = 0; k < num; ++k) {
    CHECK_VAR(sub[k]);
    for (long long p = ptrb[k]; p < ptre[k]; ++p) CHECK_CON(asub[p]);
  }
  for (int k = 0; k < num; ++k) {
    for (auto &row : t->arows) row.erase(sub[k]);
    for (long long p = ptrb[k]; p < ptre[k]; ++p) if (aval[p] != 0.0) t->arows[asub[p]][sub[k]] = aval[p];
  }
  return RESCODE_OK;
}

API int MSK_XX_putaijlist64(Task *t, long long num, const int *subi, const int *subj, const double *val) {
  for (long long k = 0; k < num; ++k) { CHECK_CON(subi[k]); CHECK_VAR(subj[k]); }
  for (long long k = 0; k < num; ++k) {
    if (val[k] == 0.0) t->arows[subi[k]].erase(subj[k]);
    else t->arows[subi[k]][subj[k]] = val[k];
  }
  return RESCODE_OK;
}

API int MSK_XX_putclist(Task *t, int num, const int *subj, const double *val) {
  for (int k = 0; k < num; ++k) CHECK_VAR(subj[k]);
  for (int k = 0; k < num; ++k) t->c[subj[k]] = val[k];
  return RESCODE_OK;
}

API int MSK_XX_putcslice(Task *t, int first, int last, const double *slice) {
  CHECK(first >= 0 && first <= last && last <= t->numvar, RESCODE_ERR_INDEX, "Invalid variable slice");
  for (int j = first; j < last; ++j) t->c[j] = slice[j - first];
  return RESCODE_OK;
}

API int MSK_XX_putcfix(Task *t, double cfix) { t->cfix = cfix; return RESCODE_OK; }
API int MSK_XX_putobjsense(Task *t, int sense) { t->sense = sense; return RESCODE_OK; }

static int check_bar_term(Task *t, int j, long long num, const long long *mat) {
  CHECK(j >= 0 && j < (int)t->bardim.size(), RESCODE_ERR_INDEX, "Semidefinite variable index is out of range");
  for (long long k = 0; k < num; ++k) {
    CHECK(mat[k] >= 0 && mat[k] < (long long)t->symmats.size(), RESCODE_ERR_INDEX, "Symmetric matrix index is out of range");
    CHECK(t->symmats[mat[k]].dim == t->bardim[j], RESCODE_ERR_DATA, "Symmetric matrix and semidefinite variable differ in dimension");
  }
  return RESCODE_OK;
}

API int MSK_XX_putbarcj(Task *t, int j, long long num, const long long *sub, const double *w) {
  int r = check_bar_term(t, j, num, sub);
  if (r != RESCODE_OK) return r;
  if (num == 0) t->barc.erase(j);
  else t->barc[j] = BarTerm{std::vector<long long>(sub, sub + num), std::vector<double>(w, w + num)};
  return RESCODE_OK;
}

API int MSK_XX_putbarcblocktriplet(Task *t, long long num, const int *subj, const int *subk, const int *subl, const double *val) {
  std::map<int, SymMat> mats;
  for (long long k = 0; k < num; ++k) {
    CHECK(subj[k] >= 0 && subj[k] < (int)t->bardim.size(), RESCODE_ERR_INDEX, "Semidefinite variable index is out of range");
    CHECK(subk[k] >= subl[k] && subl[k] >= 0 && subk[k] < t->bardim[subj[k]], RESCODE_ERR_INDEX, "Triplet is not in the lower triangle");
    SymMat &m = mats[subj[k]];
    m.dim = t->bardim[subj[k]];
    m.subi.push_back(subk[k]); m.subj.push_back(subl[k]); m.val.push_back(val[k]);
  }
  for (auto &jm : mats) {
    t->symmats.push_back(jm.second);
    t->barc[jm.first] = BarTerm{{(long long)t->symmats.size() - 1}, {1.0}};
  }
  return RESCODE_OK;
}

API int MSK_XX_putbararowlist(Task *t, int num, const int *subi, const long long *ptrb, const long long *ptre, const int *subj,
                              const long long *nummat, const long long *matidx, const double *weights) {
  std::vector<long long> start;
  long long pos = 0;
  for (int k = 0; k < num; ++k) {
    CHECK_CON(subi[k]);
    for (long long p = ptrb[k]; p < ptre[k]; ++p) {
      int r = check_bar_term(t, subj[p], 0, nullptr);
      if (r != RESCODE_OK) return r;
    }
  }
  // matidx/weights are laid out term after term, nummat[p] entries for term p.
  long long n = 0;
  for (int k = 0; k < num; ++k) if (ptre[k] > n) n = ptre[k];
  start.resize(n + 1);
  for (long long p = 0; p < n; ++p) { start[p] = pos; pos += nummat[p]; }
  for (int k = 0; k < num; ++k) {
    for (auto it = t->bara.begin(); it != t->bara.end();) it = it->first.first == subi[k] ? t->bara.erase(it) : std::next(it);
    for (long long p = ptrb[k]; p < ptre[k]; ++p) {
      int r = check_bar_term(t, subj[p], nummat[p], matidx + start[p]);
      if (r != RESCODE_OK) return r;
      BarTerm &bt = t->bara[{subi[k], subj[p]}];
      bt.mat.insert(bt.mat.end(), matidx + start[p], matidx + start[p] + nummat[p]);
      bt.w.insert(bt.w.end(), weights + start[p], weights + start[p] + nummat[p]);
    }
  }
  return RESCODE_OK;
}

API int MSK_XX_putbaraijlist(Task *t, int num, const int *subi, const int *subj, const long long *ab, const long long *ae,
                             const long long *matidx, const double *weights) {
  for (int k = 0; k < num; ++k) {
    CHECK_CON(subi[k]);
    int r = check_bar_term(t, subj[k], ae[k] - ab[k], matidx + ab[k]);
    if (r != RESCODE_OK) return r;
  }
  for (int k = 0; k < num; ++k) {
    if (ae[k] == ab[k]) t->bara.erase({subi[k], subj[k]});
    else t->bara[{subi[k], subj[k]}] = BarTerm{std::vector<long long>(matidx + ab[k], matidx + ae[k]), std::vector<double>(weights + ab[k], weights + ae[k])};
  }
  return RESCODE_OK;
}

API int MSK_XX_putvartype(Task *t, int j, int vt) { CHECK_VAR(j); t->vartype[j] = vt; return RESCODE_OK; }

API int MSK_XX_putvartypelist(Task *t, int num, const int *subj, const int *vt) {
  for (int k = 0; k < num; ++k) CHECK_VAR(subj[k]);
  for (int k = 0; k < num; ++k) t->vartype[subj[k]] = vt[k];
  return RESCODE_OK;
}

// Quadratic terms are kept as lower-triangle entries.
static int put_q(Task *t, QMap &q, int num, const int *subi, const int *subj, const double *val) {
  for (int k = 0; k < num; ++k) { CHECK_VAR(subi[k]); CHECK_VAR(subj[k]); }
  q.clear();
  for (int k = 0; k < num; ++k) q[{std::max(subi[k], subj[k]), std::min(subi[k], subj[k])}] += val[k];
  return RESCODE_OK;
}

API int MSK_XX_putqobj(Task *t, int num, const int *subi, const int *subj, const double *val) { return put_q(t, t->qobj, num, subi, subj, val); }

API int MSK_XX_putqobjij(Task *t, int i, int j, double v) {
  CHECK_VAR(i); CHECK_VAR(j);
  t->qobj[{std::max(i, j), std::min(i, j)}] = v;
  return RESCODE_OK;
}

API int MSK_XX_putqconk(Task *t, int k, int num, const int *subi, const int *subj, const double *val) {
  CHECK_CON(k);
  return put_q(t, t->qcon[k], num, subi, subj, val);
}

API int MSK_XX_putqcon(Task *t, int num, const int *subk, const int *subi, const int *subj, const double *val) {
  for (int k = 0; k < num; ++k) { CHECK_CON(subk[k]); CHECK_VAR(subi[k]); CHECK_VAR(subj[k]); }
  for (int k = 0; k < num; ++k) t->qcon[subk[k]].clear();
  for (int k = 0; k < num; ++k) t->qcon[subk[k]][{std::max(subi[k], subj[k]), std::min(subi[k], subj[k])}] += val[k];
  return RESCODE_OK;
}

// ---------------------------------------------------------------- symmetric-matrix store
API int MSK_XX_appendsparsesymmatlist(Task *t, int num, const int *dims, const long long *nz, const int *subi, const int *subj,
                                      const double *val, long long *idx) {
  long long p = 0;
  for (int k = 0; k < num; ++k) {
    CHECK(dims[k] > 0, RESCODE_ERR_DATA, "Invalid dimension of a symmetric matrix");
    for (long long q = p; q < p + nz[k]; ++q)
      CHECK(subi[q] >= subj[q] && subj[q] >= 0 && subi[q] < dims[k], RESCODE_ERR_INDEX, "Symmetric matrix entry is not in the lower triangle");
    p += nz[k];
  }
  p = 0;
  for (int k = 0; k < num; ++k) {
    SymMat m;
    m.dim = dims[k];
    m.subi.assign(subi + p, subi + p + nz[k]); m.subj.assign(subj + p, subj + p + nz[k]); m.val.assign(val + p, val + p + nz[k]);
    p += nz[k];
    t->symmats.push_back(m);
    idx[k] = (long long)t->symmats.size() - 1;
  }
  return RESCODE_OK;
}

API int MSK_XX_getnumsymmat(Task *t, long long *num) { *num = (long long)t->symmats.size(); return RESCODE_OK; }

API int MSK_XX_getsymmatinfo(Task *t, long long idx, int *dim, long long *nz, int *type) {
  CHECK(idx >= 0 && idx < (long long)t->symmats.size(), RESCODE_ERR_INDEX, "Symmetric matrix index is out of range");
  *dim = t->symmats[idx].dim; *nz = (long long)t->symmats[idx].val.size(); *type = SYMMATTYPE_SPARSE;
  return RESCODE_OK;
}

API int MSK_XX_getsparsesymmat(Task *t, long long idx, long long maxlen, int *subi, int *subj, double *val) {
  CHECK(idx >= 0 && idx < (long long)t->symmats.size(), RESCODE_ERR_INDEX, "Symmetric matrix index is out of range");
  SymMat &m = t->symmats[idx];
  CHECK(maxlen >= (long long)m.val.size(), RESCODE_ERR_DATA, "Output arrays are too short");
  for (size_t k = 0; k < m.val.size(); ++k) { subi[k] = m.subi[k]; subj[k] = m.subj[k]; val[k] = m.val[k]; }
  return RESCODE_OK;
}

// ---------------------------------------------------------------- names and capacity hints
API int MSK_XX_puttaskname(Task *t, const char *name) { t->taskname = name; return RESCODE_OK; }
API int MSK_XX_putobjname(Task *t, const char *name) { t->objname = name; return RESCODE_OK; }
API int MSK_XX_putvarname(Task *t, int j, const char *name) { CHECK_VAR(j); t->varnames[j] = name; return RESCODE_OK; }

API int MSK_XX_putconename(Task *t, int k, const char *name) {
  CHECK(k >= 0 && k < (int)t->cones.size(), RESCODE_ERR_INDEX, "Cone index is out of range");
  t->conenames[k] = name;
  return RESCODE_OK;
}

// Expands %0, %1, ... in fmt to the element's index in each dimension.
static std::string format_name(const char *fmt, int ndims, const int *dims, long long lin) {
  std::vector<long long> idx(ndims);
  for (int d = ndims - 1; d >= 0; --d) { idx[d] = lin % dims[d]; lin /= dims[d]; }
  std::string r;
  for (const char *p = fmt; *p; ++p) {
    if (*p == '%' && p[1] >= '0' && p[1] <= '9') {
      int d = (int)strtol(p + 1, (char **)&p, 10); --p;
      if (d < ndims) r += std::to_string(idx[d]);
    } else r += *p;
  }
  return r;
}

static int generate_names(Task *t, std::vector<std::string> &names, int limit, int num, const int *sub, const char *fmt, int ndims, const int *dims, const long long *sp) {
  for (int k = 0; k < num; ++k) CHECK(sub[k] >= 0 && sub[k] < limit, RESCODE_ERR_INDEX, "Index is out of range");
  for (int k = 0; k < num; ++k) names[sub[k]] = format_name(fmt, ndims, dims, sp ? sp[k] : k);
  return RESCODE_OK;
}

API int MSK_XX_generatevarnames(Task *t, int num, const int *subj, const char *fmt, int ndims, const int *dims, const long long *sp) {
  return generate_names(t, t->varnames, t->numvar, num, subj, fmt, ndims, dims, sp);
}

API int MSK_XX_generateconnames(Task *t, int num, const int *subi, const char *fmt, int ndims, const int *dims, const long long *sp) {
  return generate_names(t, t->connames, t->numcon, num, subi, fmt, ndims, dims, sp);
}

API int MSK_XX_putmaxnumvar(Task *t, int n) { t->maxnumvar = n; return RESCODE_OK; }
API int MSK_XX_putmaxnumcon(Task *t, int n) { t->maxnumcon = n; return RESCODE_OK; }
API int MSK_XX_putmaxnumcone(Task *t, int n) { t->maxnumcone = n; return RESCODE_OK; }
API int MSK_XX_getmaxnumcone(Task *t, int *n) { *n = std::max(t->maxnumcone, (int)t->cones.size()); return RESCODE_OK; }
API int MSK_XX_putmaxnumbarvar(Task *t, int n) { t->maxnumbarvar = n; return RESCODE_OK; }
API int MSK_XX_putmaxnumanz(Task *t, long long n) { t->maxnumanz = n; return RESCODE_OK; }
API int MSK_XX_putmaxnumqnz(Task *t, long long n) { t->maxnumqnz = n; return RESCODE_OK; }

API int MSK_XX_getmaxnumqnz64(Task *t, long long *n) {
  long long nz = (long long)t->qobj.size();
  for (auto &q : t->qcon) nz += (long long)q.size();
  *n = std::max(t->maxnumqnz, nz);
  return RESCODE_OK;
}

// ---------------------------------------------------------------- parameters
struct ParamInfo { const char *name; char type; int index; };
static const ParamInfo param_table[] = {
  {"intpnt_max_iterations", 'i', IPARAM_INTPNT_MAX_ITERATIONS}, {"log", 'i', IPARAM_LOG},
  {"mio_max_num_branches", 'i', IPARAM_MIO_MAX_NUM_BRANCHES},
  {"intpnt_co_tol_pfeas", 'd', DPARAM_INTPNT_CO_TOL_PFEAS}, {"intpnt_co_tol_dfeas", 'd', DPARAM_INTPNT_CO_TOL_DFEAS},
  {"intpnt_co_tol_rel_gap", 'd', DPARAM_INTPNT_CO_TOL_REL_GAP}, {"intpnt_co_tol_infeas", 'd', DPARAM_INTPNT_CO_TOL_INFEAS},
  {"mio_tol_abs_relax_int", 'd', DPARAM_MIO_TOL_ABS_RELAX_INT},
  {"remote_optserver_host", 's', SPARAM_REMOTE_OPTSERVER_HOST},
};

static const ParamInfo *find_param(const char *name) {
  for (const ParamInfo &p : param_table) if (strcmp(p.name, name) == 0) return &p;
  return nullptr;
}

API int MSK_XX_putintparam(Task *t, int param, int v) {
  CHECK(param >= 0 && param < 3, RESCODE_ERR_PARAM_NAME, "Unknown integer parameter");
  t->par.ipar[param] = v;
  return RESCODE_OK;
}

API int MSK_XX_putdouparam(Task *t, int param, double v) {
  CHECK(param >= 0 && param < 5, RESCODE_ERR_PARAM_NAME, "Unknown double parameter");
  t->par.dpar[param] = v;
  return RESCODE_OK;
}

API int MSK_XX_putstrparam(Task *t, int param, const char *v) {
  CHECK(param == SPARAM_REMOTE_OPTSERVER_HOST, RESCODE_ERR_PARAM_NAME, "Unknown string parameter");
  t->par.spar[param] = v;
  return RESCODE_OK;
}

API int MSK_XX_putnaintparam(Task *t, const char *name, int v) {
  const ParamInfo *p = find_param(name);
  CHECK(p && p->type == 'i', RESCODE_ERR_PARAM_NAME, std::string("Unknown integer parameter ") + name);
  t->par.ipar[p->index] = v;
  return RESCODE_OK;
}

API int MSK_XX_putnadouparam(Task *t, const char *name, double v) {
  const ParamInfo *p = find_param(name);
  CHECK(p && p->type == 'd', RESCODE_ERR_PARAM_NAME, std::string("Unknown double parameter ") + name);
  t->par.dpar[p->index] = v;
  return RESCODE_OK;
}

API int MSK_XX_putnastrparam(Task *t, const char *name, const char *v) {
  const ParamInfo *p = find_param(name);
  CHECK(p && p->type == 's', RESCODE_ERR_PARAM_NAME, std::string("Unknown string parameter ") + name);
  t->par.spar[p->index] = v;
  return RESCODE_OK;
}

// Sets a parameter of any type from its value written as text.
API int MSK_XX_putparam(Task *t, const char *name, const char *value) {
  const ParamInfo *p = find_param(name);
  CHECK(p, RESCODE_ERR_PARAM_NAME, std::string("Unknown parameter ") + name);
  char *end = nullptr;
  if (p->type == 's') { t->par.spar[p->index] = value; return RESCODE_OK; }
  double v = strtod(value, &end);
  CHECK(end != value && *end == 0 && (p->type == 'd' || v == (int)v), RESCODE_ERR_PARAM_VALUE, std::string("Invalid value for parameter ") + name);
  if (p->type == 'i') t->par.ipar[p->index] = (int)v;
  else t->par.dpar[p->index] = v;
  return RESCODE_OK;
}

// A parameter file has one "name value" per line; blank lines and lines starting with % are skipped.
API int MSK_XX_readparamfile(Task *t, const char *filename) {
  std::ifstream in(filename);
  CHECK(in, RESCODE_ERR_FILE_OPEN, std::string("Cannot open ") + filename);
  std::string line;
  while (std::getline(in, line)) {
    std::istringstream ls(line);
    std::string name, value;
    if (!(ls >> name) || name[0] == '%') continue;
    ls >> value;
    int r = MSK_XX_putparam(t, name.c_str(), value.c_str());
    if (r != RESCODE_OK) return r;
  }
  return RESCODE_OK;
}

// ---------------------------------------------------------------- solutions
API int MSK_XX_solutiondef(Task *t, int w, int *isdef) { CHECK_SOL(w); *isdef = t->sol[w].defined ? 1 : 0; return RESCODE_OK; }
API int MSK_XX_getsolsta(Task *t, int w, int *s) { CHECK_DEF(w); *s = t->sol[w].solsta; return RESCODE_OK; }
API int MSK_XX_getprosta(Task *t, int w, int *s) { CHECK_DEF(w); *s = t->sol[w].prosta; return RESCODE_OK; }
API int MSK_XX_getprimalobj(Task *t, int w, double *v) { CHECK_DEF(w); *v = t->sol[w].pobj; return RESCODE_OK; }
API int MSK_XX_getdualobj(Task *t, int w, double *v) { CHECK_DEF(w); *v = t->sol[w].dobj; return RESCODE_OK; }

// Getters and setters of a whole item and of a slice [first,last) of it.
#define SOL_ITEM(NAME, FIELD, T, LEN)                                                          \
  API int MSK_XX_get##NAME(Task *t, int w, T *out) {                                           \
    CHECK_DEF(w); sol_fit(t, t->sol[w]);                                                       \
    std::copy(t->sol[w].FIELD.begin(), t->sol[w].FIELD.end(), out);                           \
    return RESCODE_OK;                                                                         \
  }                                                                                            \
  API int MSK_XX_get##NAME##slice(Task *t, int w, int first, int last, T *out) {               \
    CHECK_DEF(w); sol_fit(t, t->sol[w]);                                                       \
    CHECK(first >= 0 && first <= last && last <= LEN, RESCODE_ERR_INDEX, "Invalid slice");    \
    std::copy(t->sol[w].FIELD.begin() + first, t->sol[w].FIELD.begin() + last, out);           \
    return RESCODE_OK;                                                                         \
  }                                                                                            \
  API int MSK_XX_put##NAME##slice(Task *t, int w, int first, int last, const T *in) {          \
    CHECK_SOL(w); sol_fit(t, t->sol[w]);                                                       \
    CHECK(first >= 0 && first <= last && last <= LEN, RESCODE_ERR_INDEX, "Invalid slice");    \
    std::copy(in, in + (last - first), t->sol[w].FIELD.begin() + first);                       \
    t->sol[w].defined = true;                                                                  \
    return RESCODE_OK;                                                                         \
  }                                                                                            \
  API int MSK_XX_put##NAME(Task *t, int w, const T *in) { return MSK_XX_put##NAME##slice(t, w, 0, LEN, in); }

SOL_ITEM(skc, skc, int, t->numcon)
SOL_ITEM(skx, skx, int, t->numvar)
SOL_ITEM(skn, skn, int, (int)t->cones.size())
SOL_ITEM(xc, xc, double, t->numcon)
SOL_ITEM(xx, xx, double, t->numvar)
SOL_ITEM(y, y, double, t->numcon)
SOL_ITEM(slc, slc, double, t->numcon)
SOL_ITEM(suc, suc, double, t->numcon)
SOL_ITEM(slx, slx, double, t->numvar)
SOL_ITEM(sux, sux, double, t->numvar)
SOL_ITEM(snx, snx, double, t->numvar)

API int MSK_XX_putsolution(Task *t, int w, const int *skc, const int *skx, const int *skn, const double *xc, const double *xx,
                           const double *y, const double *slc, const double *suc, const double *slx, const double *sux, const double *snx) {
  CHECK_SOL(w);
  Solution &s = t->sol[w];
  sol_fit(t, s);
  int n = t->numvar, m = t->numcon, k = (int)t->cones.size();
  if (skc) s.skc.assign(skc, skc + m);
  if (skx) s.skx.assign(skx, skx + n);
  if (skn) s.skn.assign(skn, skn + k);
  if (xc) s.xc.assign(xc, xc + m);
  if (xx) s.xx.assign(xx, xx + n);
  if (y) s.y.assign(y, y + m);
  if (slc) s.slc.assign(slc, slc + m);
  if (suc) s.suc.assign(suc, suc + m);
  if (slx) s.slx.assign(slx, slx + n);
  if (sux) s.sux.assign(sux, sux + n);
  if (snx) s.snx.assign(snx, snx + n);
  s.defined = true;
  return RESCODE_OK;
}

API int MSK_XX_putconsolutioni(Task *t, int i, int w, int sk, double x, double sl, double su) {
  CHECK_CON(i); CHECK_SOL(w);
  Solution &s = t->sol[w];
  sol_fit(t, s);
  s.skc[i] = sk; s.xc[i] = x; s.slc[i] = sl; s.suc[i] = su;
  s.defined = true;
  return RESCODE_OK;
}

API int MSK_XX_putvarsolutionj(Task *t, int j, int w, int sk, double x, double sl, double su, double sn) {
  CHECK_VAR(j); CHECK_SOL(w);
  Solution &s = t->sol[w];
  sol_fit(t, s);
  s.skx[j] = sk; s.xx[j] = x; s.slx[j] = sl; s.sux[j] = su; s.snx[j] = sn;
  s.defined = true;
  return RESCODE_OK;
}

API int MSK_XX_putsolutionyi(Task *t, int i, int w, double y) {
  CHECK_CON(i); CHECK_SOL(w);
  sol_fit(t, t->sol[w]);
  t->sol[w].y[i] = y;
  t->sol[w].defined = true;
  return RESCODE_OK;
}

static int get_bar(Task *t, int w, bool primal, int first, int last, long long size, double *out) {
  CHECK_DEF(w);
  CHECK(first >= 0 && first <= last && last <= (int)t->bardim.size(), RESCODE_ERR_INDEX, "Invalid semidefinite variable slice");
  sol_fit(t, t->sol[w]);
  auto &bar = primal ? t->sol[w].barx : t->sol[w].bars;
  long long p = 0;
  for (int j = first; j < last; ++j) {
    CHECK(p + (long long)bar[j].size() <= size, RESCODE_ERR_DATA, "Output array is too short");
    std::copy(bar[j].begin(), bar[j].end(), out + p);
    p += (long long)bar[j].size();
  }
  return RESCODE_OK;
}

API int MSK_XX_getbarxj(Task *t, int w, int j, double *out) { return get_bar(t, w, true, j, j + 1, 1LL << 62, out); }
API int MSK_XX_getbarsj(Task *t, int w, int j, double *out) { return get_bar(t, w, false, j, j + 1, 1LL << 62, out); }
API int MSK_XX_getbarxslice(Task *t, int w, int first, int last, long long size, double *out) { return get_bar(t, w, true, first, last, size, out); }
API int MSK_XX_getbarsslice(Task *t, int w, int first, int last, long long size, double *out) { return get_bar(t, w, false, first, last, size, out); }

// ---------------------------------------------------------------- callbacks, streams, information
API int MSK_XX_putcallbackfunc(Task *t, callback_t f, void *handle) { t->cbfunc = f; t->cbhandle = handle; return RESCODE_OK; }

API int MSK_XX_linkfunctotaskstream(Task *t, int which, void *handle, stream_t f) {
  CHECK(which >= 0 && which <= STREAMTYPE_LOG, RESCODE_ERR_INDEX, "Invalid stream type");
  t->strmfunc[which] = f; t->strmhandle[which] = handle;
  return RESCODE_OK;
}

API int MSK_XX_unlinkfuncfromtaskstream(Task *t, int which) {
  CHECK(which >= 0 && which <= STREAMTYPE_LOG, RESCODE_ERR_INDEX, "Invalid stream type");
  t->strmfunc[which] = nullptr; t->strmhandle[which] = nullptr;
  return RESCODE_OK;
}

API int MSK_XX_getdouinf(Task *t, int i, double *v) { CHECK(i >= 0 && i < NUM_DINFITEM, RESCODE_ERR_INDEX, "Invalid information item"); *v = t->dinf[i]; return RESCODE_OK; }
API int MSK_XX_getintinf(Task *t, int i, int *v) { CHECK(i >= 0 && i < NUM_IINFITEM, RESCODE_ERR_INDEX, "Invalid information item"); *v = t->iinf[i]; return RESCODE_OK; }
API int MSK_XX_getlintinf(Task *t, int i, long long *v) { CHECK(i >= 0 && i < NUM_LIINFITEM, RESCODE_ERR_INDEX, "Invalid information item"); *v = t->liinf[i]; return RESCODE_OK; }

// ---------------------------------------------------------------- optimization, local and "remote"
API int MSK_XX_optimizetrm(Task *t, int *trm) { return task_optimize(t, trm); }

// There is no server here: the server's part is done in this process.
API int MSK_XX_optimizermt(Task *t, const char *server, const char *port, int *trm) {
  task_log(t, std::string("Remote optimization on ") + server + ":" + port + " (in process)");
  return task_optimize(t, trm);
}

API int MSK_XX_putoptserverhost(Task *t, const char *host) { t->par.spar[SPARAM_REMOTE_OPTSERVER_HOST] = host ? host : ""; return RESCODE_OK; }

// No job is ever submitted, so no token has a result.
API int MSK_XX_asyncgetresult(Task *t, const char *server, const char *port, const char *token, int *respavailable, int *resp, int *trm) {
  *respavailable = 0; *resp = RESCODE_OK; *trm = RESCODE_OK;
  return RESCODE_OK;
}
