// Stand-in for the native optimizer library: the conic interior-point solver it uses.
// Form solved: minimize c'x subject to A x = b, h - G x in K, x free.
// Dual: c + A'y + G'z = 0, z in K* (the dual cone).
#pragma once
#include <functional>
#include <string>
#include <vector>

enum ConeKind { CONE_NONNEG = 0, CONE_QUAD = 1, CONE_PSD = 2, CONE_EXP = 3, CONE_POW = 4 };

// One block of K, in order. Sizes: NONNEG dim; QUAD dim (x0 >= |x1..|); PSD dim = order n,
// size n(n+1)/2 in svec form (lower triangle, column by column, off-diagonals times sqrt(2));
// EXP 3 (x0 >= x1 exp(x2/x1), x0, x1 >= 0); POW dim >= 3 (x0^alpha x1^(1-alpha) >= |x2..|).
struct ConeBlock { int kind; int dim; double alpha; };

struct ConicProblem {
  int n = 0, p = 0, m = 0;      // variables, equality rows, cone rows
  std::vector<double> c;        // n
  std::vector<double> A, b;     // p x n row-major, p
  std::vector<double> G, h;     // m x n row-major, m
  std::vector<ConeBlock> cones; // their sizes add up to m
};

enum ConicStatus { CONIC_OPTIMAL = 0, CONIC_PRIMAL_INFEASIBLE = 1, CONIC_DUAL_INFEASIBLE = 2,
                   CONIC_UNKNOWN = 3, CONIC_USER_BREAK = 4 };

struct ConicSettings {
  int max_iter = 400;
  double tol_pfeas = 1e-8, tol_dfeas = 1e-8, tol_rgap = 1e-8, tol_infeas = 1e-10;
  // Called once per iteration; a non-zero return stops the solve (CONIC_USER_BREAK).
  std::function<int(int iter, double pobj, double dobj, double mu)> callback;
  std::function<void(const std::string &)> log; // one line per call, no newline
};

struct ConicResult {
  int status = CONIC_UNKNOWN;
  int iterations = 0;
  // OPTIMAL / UNKNOWN / USER_BREAK: the (last) iterate divided by tau.
  // PRIMAL_INFEASIBLE: y, z a certificate: A'y + G'z ~ 0, z in K*, b'y + h'z = -1; x, s zero.
  // DUAL_INFEASIBLE: x, s a ray: A x ~ 0, G x + s ~ 0, s in K, c'x = -1; y, z zero.
  std::vector<double> x, y, z, s;
  double pobj = 0, dobj = 0;  // c'x and -b'y - h'z
};

int conic_solve(const ConicProblem &prob, const ConicSettings &set, ConicResult &res);
