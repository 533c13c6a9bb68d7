// Stand-in for the native optimizer library: what an environment and a task hold.
// Everything the C# wrappers put is kept here and handed back on get; optimize.cpp solves it.
#pragma once
#include <map>
#include <string>
#include <utility>
#include <vector>
#include "enums.h"

#define API extern "C" __attribute__((visibility("default")))

typedef int (*callback_t)(void *task, void *handle, int caller, double *dinf, int *iinf, long long *liinf);
typedef void (*stream_t)(void *handle, const char *msg);

struct Env {
  std::string lasterr;
  int licwait = 0;
  std::string licpath;
  std::vector<int> liccode;
};

struct Solution {
  bool defined = false;
  int prosta = PROSTA_UNKNOWN, solsta = SOLSTA_UNKNOWN;
  std::vector<int> skc, skx, skn;
  std::vector<double> xc, xx, y, slc, suc, slx, sux, snx;
  std::vector<std::vector<double>> barx, bars;
  double pobj = 0, dobj = 0;
};

struct Cone { int type = CONETYPE_QUAD; double par = 0; std::vector<int> sub; };
struct SymMat { int dim = 0; std::vector<int> subi, subj; std::vector<double> val; };
// A weighted sum of stored symmetric matrices.
struct BarTerm { std::vector<long long> mat; std::vector<double> w; };
typedef std::map<std::pair<int, int>, double> QMap; // lower triangle (i >= j)

// Parameters the stand-in's optimizer reads, by enum value.
struct Params {
  int ipar[3] = {400, 1, 100000};                // intpnt_max_iterations, log, mio_max_num_branches
  double dpar[5] = {1e-8, 1e-8, 1e-8, 1e-10, 1e-6}; // tolerances: pfeas, dfeas, rel_gap, infeas, integrality
  std::string spar[1];                            // remote_optserver_host
};

struct Task {
  Env *env = nullptr;
  int lastres = RESCODE_OK;
  std::string lasterr;
  std::string taskname, objname;
  int numvar = 0, numcon = 0;
  std::vector<int> bkx, bkc;
  std::vector<double> blx, bux, blc, buc, c;
  std::vector<std::map<int, double>> arows;
  double cfix = 0;
  int sense = OBJSENSE_MINIMIZE;
  std::vector<Cone> cones;
  std::vector<int> bardim;
  std::vector<SymMat> symmats;
  std::map<std::pair<int, int>, BarTerm> bara;
  std::map<int, BarTerm> barc;
  QMap qobj;
  std::vector<QMap> qcon;
  std::vector<int> vartype;
  std::vector<std::string> varnames, connames, conenames;
  int maxnumvar = 0, maxnumcon = 0, maxnumcone = 0, maxnumbarvar = 0;
  long long maxnumanz = 0, maxnumqnz = 0;
  Params par;
  Solution sol[3];
  callback_t cbfunc = nullptr;
  void *cbhandle = nullptr;
  stream_t strmfunc[STREAMTYPE_LOG + 1] = {nullptr};
  void *strmhandle[STREAMTYPE_LOG + 1] = {nullptr};
  double dinf[NUM_DINFITEM] = {0};
  int iinf[NUM_IINFITEM] = {0};
  long long liinf[NUM_LIINFITEM] = {0};
};

// Records an error message on the task and returns the code.
int task_error(Task *t, int code, const std::string &msg);
// Resizes a solution's arrays to the task's current sizes.
void sol_fit(Task *t, Solution &s);
// Writes a line to the task's log stream, if one is linked.
void task_log(Task *t, const std::string &line);
// Solves the task (optimize.cpp).
int task_optimize(Task *t, int *trm);
// Reads a task file written by writedata (files.cpp).
int task_read(Task *t, const char *filename);
