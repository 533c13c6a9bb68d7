// Stand-in for the native optimizer library: task files in its own plain text format, solution
// files in the same style, parameter files (task.cpp) and the task summary.
#include <cstring>
#include <fstream>
#include <iomanip>
#include <limits>
#include <sstream>
#include "task.h"

static const char *MAGIC = "#stand-in-task-file 1";

static void put_term(std::ostream &o, const BarTerm &b) {
  o << b.mat.size();
  for (size_t k = 0; k < b.mat.size(); ++k) o << ' ' << b.mat[k] << ' ' << b.w[k];
  o << '\n';
}

// Reads a number written by writedata; strtod also takes "inf" and "-inf".
struct Num { double &v; };
static std::istream &operator>>(std::istream &in, Num &&n) {
  std::string s;
  if (in >> s) n.v = strtod(s.c_str(), nullptr);
  return in;
}

static bool get_term(std::istream &in, BarTerm &b) {
  size_t n = 0;
  if (!(in >> n)) return false;
  b.mat.resize(n); b.w.resize(n);
  for (size_t k = 0; k < n; ++k) in >> b.mat[k] >> Num{b.w[k]};
  return (bool)in;
}

API int MSK_XX_writedata(Task *t, const char *filename) {
  std::ofstream o(filename);
  if (!o) return task_error(t, RESCODE_ERR_FILE_OPEN, std::string("Cannot open ") + filename);
  o << std::setprecision(17) << MAGIC << '\n';
  o << "name " << std::quoted(t->taskname) << ' ' << std::quoted(t->objname) << '\n';
  o << "objective " << t->sense << ' ' << t->cfix << '\n';
  o << "vars " << t->numvar << '\n';
  for (int j = 0; j < t->numvar; ++j)
    o << t->bkx[j] << ' ' << t->blx[j] << ' ' << t->bux[j] << ' ' << t->c[j] << ' ' << t->vartype[j] << ' ' << std::quoted(t->varnames[j]) << '\n';
  o << "cons " << t->numcon << '\n';
  for (int i = 0; i < t->numcon; ++i) {
    o << t->bkc[i] << ' ' << t->blc[i] << ' ' << t->buc[i] << ' ' << std::quoted(t->connames[i]) << ' ' << t->arows[i].size();
    for (auto &e : t->arows[i]) o << ' ' << e.first << ' ' << e.second;
    o << ' ' << t->qcon[i].size();
    for (auto &e : t->qcon[i]) o << ' ' << e.first.first << ' ' << e.first.second << ' ' << e.second;
    o << '\n';
  }
  o << "qobj " << t->qobj.size() << '\n';
  for (auto &e : t->qobj) o << e.first.first << ' ' << e.first.second << ' ' << e.second << '\n';
  o << "cones " << t->cones.size() << '\n';
  for (size_t k = 0; k < t->cones.size(); ++k) {
    o << t->cones[k].type << ' ' << t->cones[k].par << ' ' << std::quoted(t->conenames[k]) << ' ' << t->cones[k].sub.size();
    for (int j : t->cones[k].sub) o << ' ' << j;
    o << '\n';
  }
  o << "barvars " << t->bardim.size() << '\n';
  for (int d : t->bardim) o << d << '\n';
  o << "symmats " << t->symmats.size() << '\n';
  for (auto &m : t->symmats) {
    o << m.dim << ' ' << m.val.size();
    for (size_t q = 0; q < m.val.size(); ++q) o << ' ' << m.subi[q] << ' ' << m.subj[q] << ' ' << m.val[q];
    o << '\n';
  }
  o << "bara " << t->bara.size() << '\n';
  for (auto &e : t->bara) { o << e.first.first << ' ' << e.first.second << ' '; put_term(o, e.second); }
  o << "barc " << t->barc.size() << '\n';
  for (auto &e : t->barc) { o << e.first << ' '; put_term(o, e.second); }
  o << "end\n";
  return o ? RESCODE_OK : task_error(t, RESCODE_ERR_FILE_OPEN, std::string("Cannot write ") + filename);
}

// Reads a file written by writedata into t, replacing its problem.
int task_read(Task *t, const char *filename) {
  std::ifstream in(filename);
  if (!in) return task_error(t, RESCODE_ERR_FILE_OPEN, std::string("Cannot open ") + filename);
  std::string line, key;
  if (!std::getline(in, line) || line != MAGIC) return task_error(t, RESCODE_ERR_FILE_READ, std::string(filename) + " is not in the task file format");
  Task r;
  r.env = t->env; r.par = t->par;
  r.cbfunc = t->cbfunc; r.cbhandle = t->cbhandle;
  std::copy(t->strmfunc, t->strmfunc + STREAMTYPE_LOG + 1, r.strmfunc);
  std::copy(t->strmhandle, t->strmhandle + STREAMTYPE_LOG + 1, r.strmhandle);
  size_t n = 0;
  in >> key >> std::quoted(r.taskname) >> std::quoted(r.objname) >> key >> r.sense >> Num{r.cfix} >> key >> r.numvar;
  r.bkx.resize(r.numvar); r.blx.resize(r.numvar); r.bux.resize(r.numvar); r.c.resize(r.numvar); r.vartype.resize(r.numvar); r.varnames.resize(r.numvar);
  for (int j = 0; j < r.numvar; ++j) in >> r.bkx[j] >> Num{r.blx[j]} >> Num{r.bux[j]} >> Num{r.c[j]} >> r.vartype[j] >> std::quoted(r.varnames[j]);
  in >> key >> r.numcon;
  r.bkc.resize(r.numcon); r.blc.resize(r.numcon); r.buc.resize(r.numcon); r.connames.resize(r.numcon); r.arows.resize(r.numcon); r.qcon.resize(r.numcon);
  for (int i = 0; i < r.numcon; ++i) {
    in >> r.bkc[i] >> Num{r.blc[i]} >> Num{r.buc[i]} >> std::quoted(r.connames[i]) >> n;
    for (size_t k = 0; k < n; ++k) { int j; double v = 0; in >> j >> Num{v}; r.arows[i][j] = v; }
    in >> n;
    for (size_t k = 0; k < n; ++k) { int a, b; double v = 0; in >> a >> b >> Num{v}; r.qcon[i][{a, b}] = v; }
  }
  in >> key >> n;
  for (size_t k = 0; k < n; ++k) { int a, b; double v = 0; in >> a >> b >> Num{v}; r.qobj[{a, b}] = v; }
  in >> key >> n;
  r.cones.resize(n); r.conenames.resize(n);
  for (size_t k = 0; k < n; ++k) {
    size_t m = 0;
    in >> r.cones[k].type >> Num{r.cones[k].par} >> std::quoted(r.conenames[k]) >> m;
    r.cones[k].sub.resize(m);
    for (size_t q = 0; q < m; ++q) in >> r.cones[k].sub[q];
  }
  in >> key >> n;
  r.bardim.resize(n);
  for (size_t k = 0; k < n; ++k) in >> r.bardim[k];
  in >> key >> n;
  r.symmats.resize(n);
  for (auto &m : r.symmats) {
    size_t nz = 0;
    in >> m.dim >> nz;
    m.subi.resize(nz); m.subj.resize(nz); m.val.resize(nz);
    for (size_t q = 0; q < nz; ++q) in >> m.subi[q] >> m.subj[q] >> Num{m.val[q]};
  }
  in >> key >> n;
  for (size_t k = 0; k < n; ++k) { int i, j; in >> i >> j; get_term(in, r.bara[{i, j}]); }
  in >> key >> n;
  for (size_t k = 0; k < n; ++k) { int j; in >> j; get_term(in, r.barc[j]); }
  in >> key;
  if (!in || key != "end") return task_error(t, RESCODE_ERR_FILE_READ, std::string(filename) + " is damaged");
  *t = r;
  return RESCODE_OK;
}

API int MSK_XX_readdataautoformat(Task *t, const char *filename) { return task_read(t, filename); }

// format 0 (chosen by the file) or 1 (the stand-in's task format); no compression.
API int MSK_XX_readdataformat(Task *t, const char *filename, int format, int compress) {
  if (format != 0 && format != 1) return task_error(t, RESCODE_ERR_FILE_READ, "Unsupported file format " + std::to_string(format));
  if (compress != 0) return task_error(t, RESCODE_ERR_FILE_READ, "Unsupported compression " + std::to_string(compress));
  return task_read(t, filename);
}

// A solution file has lines "prosta P", "solsta S", "con I SK XC SLC SUC" and
// "var J SK XX SLX SUX SNX"; the rest of the solution is zero.
API int MSK_XX_readsolution(Task *t, int w, const char *filename) {
  if (w < 0 || w > SOLTYPE_ITG) return task_error(t, RESCODE_ERR_INDEX, "Invalid solution type");
  std::ifstream in(filename);
  if (!in) return task_error(t, RESCODE_ERR_FILE_OPEN, std::string("Cannot open ") + filename);
  Solution s;
  sol_fit(t, s);
  std::string line, key;
  while (std::getline(in, line)) {
    std::istringstream ls(line);
    if (!(ls >> key)) continue;
    int k = -1;
    if (key == "prosta") ls >> s.prosta;
    else if (key == "solsta") ls >> s.solsta;
    else if (key == "con" && ls >> k && k >= 0 && k < t->numcon) ls >> s.skc[k] >> s.xc[k] >> s.slc[k] >> s.suc[k];
    else if (key == "var" && ls >> k && k >= 0 && k < t->numvar) ls >> s.skx[k] >> s.xx[k] >> s.slx[k] >> s.sux[k] >> s.snx[k];
    else return task_error(t, RESCODE_ERR_FILE_READ, "Invalid line in " + std::string(filename) + ": " + line);
    if (!ls) return task_error(t, RESCODE_ERR_FILE_READ, "Invalid line in " + std::string(filename) + ": " + line);
  }
  for (int i = 0; i < t->numcon; ++i) s.y[i] = s.slc[i] - s.suc[i];
  s.defined = true;
  t->sol[w] = s;
  return RESCODE_OK;
}

API int MSK_XX_readsummary(Task *t, int which) {
  if (which < 0 || which > STREAMTYPE_LOG) return task_error(t, RESCODE_ERR_INDEX, "Invalid stream type");
  if (!t->strmfunc[which]) return RESCODE_OK;
  std::ostringstream o;
  o << "Task name: " << t->taskname << "\n"
    << "Variables: " << t->numvar << "\nConstraints: " << t->numcon << "\nCones: " << t->cones.size()
    << "\nSemidefinite variables: " << t->bardim.size() << "\n";
  const char *kinds[] = {"Basic", "Interior", "Integer"};
  for (int k = 0; k < 3; ++k)
    if (t->sol[k].defined)
      o << kinds[k] << " solution: problem status " << t->sol[k].prosta << ", solution status " << t->sol[k].solsta
        << ", primal objective " << t->sol[k].pobj << "\n";
  t->strmfunc[which](t->strmhandle[which], o.str().c_str());
  return RESCODE_OK;
}
