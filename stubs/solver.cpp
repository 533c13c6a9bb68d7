// Part of the stand-in for the native optimizer library: the conic interior-point method.
//
// Homogeneous self-dual embedding, nonsymmetric-cone style (one barrier per block, central
// path z = -mu g(s), tau kappa = mu), dense KKT solves through LAPACK. Each iteration factors
// one scaled KKT matrix and computes a predictor direction, its second-order (curvature) term
// and a centering direction; it then takes the largest predictor weight a for which
// q + a dpred + a^2/2 dcurv + (1 - a) dcent stays in a neighbourhood of the central path
// (||z + mu g(s)||_{H(s)^-1} <= beta mu per block).
#include "solver.h"

#include <algorithm>
#include <cmath>
#include <cstddef>
#include <cstdio>
#include <limits>
#include <vector>

extern "C" {
void dsytrf_(const char *uplo, const int *n, double *a, const int *lda, int *ipiv, double *work,
             const int *lwork, int *info, size_t);
void dsytrs_(const char *uplo, const int *n, const int *nrhs, const double *a, const int *lda,
             const int *ipiv, double *b, const int *ldb, int *info, size_t);
void dpotrf_(const char *uplo, const int *n, double *a, const int *lda, int *info, size_t);
void dpotri_(const char *uplo, const int *n, double *a, const int *lda, int *info, size_t);
}

namespace {

using Vec = std::vector<double>;
const double kSqrt2 = std::sqrt(2.0);
const double kInf = std::numeric_limits<double>::infinity();

double dot(const double *a, const double *b, int n) {
  double r = 0;
  for (int i = 0; i < n; ++i) r += a[i] * b[i];
  return r;
}
double dot(const Vec &a, const Vec &b) { return dot(a.data(), b.data(), (int)a.size()); }
double norm(const Vec &a) { return std::sqrt(dot(a, a)); }
double norm_inf(const Vec &a) {
  double r = 0;
  for (double v : a) r = std::max(r, std::fabs(v));
  return r;
}

// ---------- small dense symmetric helpers (column-major; symmetric so layout is moot) ----------

bool cholesky(int n, Vec &M) {
  if (n == 0) return true;
  int info = 0;
  dpotrf_("L", &n, M.data(), &n, &info, 1);
  return info == 0;
}

// In-place inverse of a symmetric positive definite matrix; false if not (numerically) PD.
bool spd_inverse(int n, Vec &M) {
  if (!cholesky(n, M)) return false;
  int info = 0;
  dpotri_("L", &n, M.data(), &n, &info, 1);
  if (info != 0) return false;
  for (int j = 0; j < n; ++j)
    for (int i = j + 1; i < n; ++i) M[j + i * n] = M[i + j * n];
  return true;
}

// svec <-> symmetric matrix of order k (lower triangle column by column, off-diagonals * sqrt 2)
void smat(int k, const double *v, Vec &M) {
  M.assign((size_t)k * k, 0.0);
  int idx = 0;
  for (int j = 0; j < k; ++j)
    for (int i = j; i < k; ++i, ++idx) {
      double val = (i == j) ? v[idx] : v[idx] / kSqrt2;
      M[i + j * k] = M[j + i * k] = val;
    }
}
void svec(int k, const Vec &M, double *v) {
  int idx = 0;
  for (int j = 0; j < k; ++j)
    for (int i = j; i < k; ++i, ++idx)
      v[idx] = (i == j) ? M[i + j * k] : 0.5 * (M[i + j * k] + M[j + i * k]) * kSqrt2;
}
Vec matmul(int k, const Vec &A, const Vec &B) {
  Vec C((size_t)k * k, 0.0);
  for (int j = 0; j < k; ++j)
    for (int l = 0; l < k; ++l) {
      double b = B[l + j * k];
      if (b == 0) continue;
      for (int i = 0; i < k; ++i) C[i + j * k] += A[i + l * k] * b;
    }
  return C;
}

// ---------------------------------- cones and barriers ----------------------------------

struct Cone {
  int kind, dim, off, ord;  // dim: rows in s; ord: matrix order for PSD
  double a;                 // power cone parameter
};

int cone_nu(const Cone &K) {
  switch (K.kind) {
    case CONE_NONNEG: return K.dim;
    case CONE_QUAD: return 2;
    case CONE_PSD: return K.ord;
    default: return 3;
  }
}

double quad_det(const double *x, int d) {  // x0^2 - |x1..|^2, computed as a product
  double r = std::sqrt(std::max(0.0, dot(x + 1, x + 1, d - 1)));
  return (x[0] - r) * (x[0] + r);
}

bool in_primal(const Cone &K, const double *x) {
  switch (K.kind) {
    case CONE_NONNEG:
      for (int i = 0; i < K.dim; ++i)
        if (!(x[i] > 0)) return false;
      return true;
    case CONE_QUAD: return x[0] > 0 && quad_det(x, K.dim) > 0;
    case CONE_PSD: {
      Vec M;
      smat(K.ord, x, M);
      return cholesky(K.ord, M);
    }
    case CONE_EXP:
      return x[0] > 0 && x[1] > 0 && x[1] * std::log(x[0] / x[1]) - x[2] > 0;
    case CONE_POW: {
      if (!(x[0] > 0 && x[1] > 0)) return false;
      double w = std::sqrt(dot(x + 2, x + 2, K.dim - 2));
      return K.a * std::log(x[0]) + (1 - K.a) * std::log(x[1]) > std::log(w);
    }
  }
  return false;
}

bool in_dual(const Cone &K, const double *z) {
  switch (K.kind) {
    case CONE_EXP:  // z0 >= -z2 exp(z1/z2 - 1), z0 > 0, z2 < 0
      return z[0] > 0 && z[2] < 0 && std::log(z[0]) > std::log(-z[2]) + z[1] / z[2] - 1;
    case CONE_POW: {
      if (!(z[0] > 0 && z[1] > 0)) return false;
      double w = std::sqrt(dot(z + 2, z + 2, K.dim - 2));
      return K.a * std::log(z[0] / K.a) + (1 - K.a) * std::log(z[1] / (1 - K.a)) > std::log(w);
    }
    default: return in_primal(K, z);  // self-dual
  }
}

// Gradient g of the barrier at interior x.
void barrier_grad(const Cone &K, const double *x, double *g) {
  const int d = K.dim;
  switch (K.kind) {
    case CONE_NONNEG:
      for (int i = 0; i < d; ++i) g[i] = -1 / x[i];
      return;
    case CONE_QUAD: {  // -log(x0^2 - |x1..|^2)
      double det = quad_det(x, d);
      for (int i = 0; i < d; ++i) g[i] = (i == 0 ? -2 : 2) * x[i] / det;
      return;
    }
    case CONE_PSD: {  // -log det X
      Vec S;
      smat(K.ord, x, S);
      if (!spd_inverse(K.ord, S)) return;
      svec(K.ord, S, g);
      for (int i = 0; i < d; ++i) g[i] = -g[i];
      return;
    }
    case CONE_EXP: {  // -log(x1 log(x0/x1) - x2) - log x0 - log x1
      double L = std::log(x[0] / x[1]), u = x[1] * L - x[2];
      g[0] = -x[1] / x[0] / u - 1 / x[0];
      g[1] = -(L - 1) / u - 1 / x[1];
      g[2] = 1 / u;
      return;
    }
    case CONE_POW: {  // -log(psi^2 - |w|^2) - (1-a) log x0 - a log x1, psi = x0^a x1^(1-a)
      const double a = K.a;
      double psi = std::exp(a * std::log(x[0]) + (1 - a) * std::log(x[1]));
      double om = std::sqrt(dot(x + 2, x + 2, d - 2)), u = (psi - om) * (psi + om);
      g[0] = -2 * a * psi * psi / (x[0] * u) - (1 - a) / x[0];
      g[1] = -2 * (1 - a) * psi * psi / (x[1] * u) - a / x[1];
      for (int i = 2; i < d; ++i) g[i] = 2 * x[i] / u;
      return;
    }
  }
}

// A factor R (d x k, column j at R[j*d]) with H = R R' for the second-order, exp and power
// barriers. Near the boundary H is dominated by huge rank-one terms; keeping them as separate
// columns lets a QR factorization produce a well-behaved square root of H.
//
// Second-order part: -log(psi^2 - |w|^2) for psi = psi(x), w = x[wb..]; its Hessian in (psi, w)
// is (2/u^2) [(psi-om)^2 q1 q1' + (psi+om)^2 q2 q2' + u (I - wh wh')] with q1,2 = (e0 +- wh)/sqrt2,
// u = psi^2 - om^2, om = |w|, wh = w/om; mapped back to x with the gradient gp of psi. Concavity
// of psi adds a positive term that the caller supplies.
void soc_factor(int d, int wb, double psi, const double *gp, const double *x,
                std::vector<Vec> &cols) {
  double om = std::sqrt(dot(x + wb, x + wb, d - wb)), u = (psi - om) * (psi + om);
  Vec wh(d, 0.0);
  if (om > 0) for (int i = wb; i < d; ++i) wh[i] = x[i] / om;
  else if (wb < d) wh[wb] = 1;
  for (int sg = -1; sg <= 1; sg += 2) {
    double f = sg < 0 ? 1 / (psi + om) : (psi + om) / u;
    Vec c(d, 0.0);
    for (int i = 0; i < wb; ++i) c[i] = f * gp[i];
    for (int i = wb; i < d; ++i) c[i] = -sg * f * wh[i];
    cols.push_back(c);
  }
  double f = std::sqrt(2 / u);
  for (int j = wb; j < d; ++j) {
    Vec c(d, 0.0);
    for (int i = wb; i < d; ++i) c[i] = f * ((i == j) - wh[i] * wh[j]);
    cols.push_back(c);
  }
}

int barrier_factor(const Cone &K, const double *x, Vec &R) {
  const int d = K.dim;
  std::vector<Vec> cols;
  auto unit = [&](int i, double v) { cols.emplace_back(d, 0.0); cols.back()[i] = v; };
  if (K.kind == CONE_QUAD) {
    double e0 = 1;
    soc_factor(d, 1, x[0], &e0, x, cols);
  } else if (K.kind == CONE_EXP) {  // H = a a'/u^2 + v v'/u + diag(1/x0^2, 1/x1^2, 0)
    double L = std::log(x[0] / x[1]), u = x[1] * L - x[2];
    cols.push_back({x[1] / x[0] / u, (L - 1) / u, -1 / u});
    cols.push_back({std::sqrt(x[1] / u) / x[0], -1 / std::sqrt(x[1] * u), 0});
    unit(0, 1 / x[0]), unit(1, 1 / x[1]);
  } else {  // power: psi = x0^a x1^(1-a); -Hess psi = a(1-a) psi v v', v = (1/x0, -1/x1)
    const double al = K.a;
    double psi = std::exp(al * std::log(x[0]) + (1 - al) * std::log(x[1]));
    double om = std::sqrt(dot(x + 2, x + 2, d - 2)), u = (psi - om) * (psi + om);
    double gp[2] = {psi * al / x[0], psi * (1 - al) / x[1]};
    soc_factor(d, 2, psi, gp, x, cols);
    double fc = psi * std::sqrt(2 * al * (1 - al) / u);
    cols.emplace_back(d, 0.0);
    cols.back()[0] = fc / x[0], cols.back()[1] = -fc / x[1];
    unit(0, std::sqrt(1 - al) / x[0]), unit(1, std::sqrt(al) / x[1]);
  }
  R.clear();
  for (const Vec &c : cols) R.insert(R.end(), c.begin(), c.end());
  return (int)cols.size();
}

// Householder QR with rows sorted by norm and column pivoting: R' P = Q T, so H = R R' = L L'
// with L = P T'. T is d x d upper triangular (row-major).
bool qr_factor(int d, int k, const Vec &R, Vec &T, std::vector<int> &perm) {
  std::vector<int> ord(k);
  std::vector<double> cn(k);
  for (int r = 0; r < k; ++r) ord[r] = r, cn[r] = dot(&R[(size_t)r * d], &R[(size_t)r * d], d);
  std::sort(ord.begin(), ord.end(), [&](int a, int b) { return cn[a] > cn[b]; });
  Vec M((size_t)k * d);  // row-major k x d
  for (int r = 0; r < k; ++r)
    for (int i = 0; i < d; ++i) M[(size_t)r * d + i] = R[(size_t)ord[r] * d + i];
  perm.resize(d);
  for (int i = 0; i < d; ++i) perm[i] = i;
  Vec v(k);
  for (int j = 0; j < d; ++j) {
    int best = j;
    double bn = -1;
    for (int c = j; c < d; ++c) {
      double s = 0;
      for (int r = j; r < k; ++r) s += M[(size_t)r * d + c] * M[(size_t)r * d + c];
      if (s > bn) bn = s, best = c;
    }
    if (!(bn > 0) || !std::isfinite(bn)) return false;
    for (int r = 0; r < k; ++r) std::swap(M[(size_t)r * d + j], M[(size_t)r * d + best]);
    std::swap(perm[j], perm[best]);
    double alpha = std::sqrt(bn) * (M[(size_t)j * d + j] > 0 ? -1 : 1), vn = 0;
    for (int r = j; r < k; ++r) v[r] = M[(size_t)r * d + j];
    v[j] -= alpha;
    for (int r = j; r < k; ++r) vn += v[r] * v[r];
    for (int c = j + 1; c < d; ++c) {
      double s = 0;
      for (int r = j; r < k; ++r) s += v[r] * M[(size_t)r * d + c];
      s *= 2 / vn;
      for (int r = j; r < k; ++r) M[(size_t)r * d + c] -= s * v[r];
    }
    M[(size_t)j * d + j] = alpha;
  }
  T.assign((size_t)d * d, 0.0);
  for (int i = 0; i < d; ++i)
    for (int c = i; c < d; ++c) T[(size_t)i * d + c] = M[(size_t)i * d + c];
  return true;
}

// Square root of the barrier Hessian of one block at s: H(s) = L L'.
//   orthant: L = diag(1/s); PSD: L v = svec(C V C') with C = chol(S)^-T; others: L = P T'.
struct Scale {
  Vec a;  // orthant: s; PSD: lower Cholesky factor of S (column-major); others: T
  Vec C;  // PSD only
  std::vector<int> perm;
};

bool make_scale(const Cone &K, const double *s, Scale &sc) {
  const int d = K.dim;
  if (K.kind == CONE_NONNEG) {
    sc.a.assign(s, s + d);
    return true;
  }
  if (K.kind == CONE_PSD) {
    const int k = K.ord;
    smat(k, s, sc.a);
    if (!cholesky(k, sc.a)) return false;
    Vec &Lc = sc.a;
    for (int j = 0; j < k; ++j)
      for (int i = 0; i < j; ++i) Lc[i + j * k] = 0;
    sc.C.assign((size_t)k * k, 0.0);  // C = Lc^-T: solve Lc X = I (X lower), C = X'
    for (int j = 0; j < k; ++j)
      for (int i = j; i < k; ++i) {
        double v = (i == j) ? 1.0 : 0.0;
        for (int l = j; l < i; ++l) v -= Lc[i + l * k] * sc.C[j + l * k];
        sc.C[j + i * k] = v / Lc[i + i * k];  // C(j,i) = X(i,j)
      }
    return true;
  }
  Vec R;
  int k = barrier_factor(K, s, R);
  return qr_factor(d, k, R, sc.a, sc.perm);
}

enum { APPLY_L = 0, APPLY_LT = 1, APPLY_LINV = 2 };

void apply_scale(const Cone &K, const Scale &sc, int mode, const double *in, double *out) {
  const int d = K.dim;
  if (K.kind == CONE_NONNEG) {
    for (int i = 0; i < d; ++i) out[i] = mode == APPLY_LINV ? in[i] * sc.a[i] : in[i] / sc.a[i];
    return;
  }
  if (K.kind == CONE_PSD) {
    const int k = K.ord;
    Vec V, Bt((size_t)k * k);
    smat(k, in, V);
    const Vec &B = mode == APPLY_LINV ? sc.a : sc.C;  // L: C V C', L': C' V C, L^-1: Lc' V Lc
    for (int j = 0; j < k; ++j)
      for (int i = 0; i < k; ++i) Bt[i + j * k] = B[j + i * k];
    if (mode == APPLY_L) svec(k, matmul(k, matmul(k, B, V), Bt), out);
    else svec(k, matmul(k, matmul(k, Bt, V), B), out);
    return;
  }
  const Vec &T = sc.a;
  const std::vector<int> &P = sc.perm;
  Vec t(d);
  if (mode == APPLY_L) {  // P T' v
    for (int c = 0; c < d; ++c) {
      double v = 0;
      for (int i = 0; i <= c; ++i) v += T[(size_t)i * d + c] * in[i];
      out[P[c]] = v;
    }
  } else {
    for (int c = 0; c < d; ++c) t[c] = in[P[c]];
    if (mode == APPLY_LT) {  // T P' v
      for (int i = 0; i < d; ++i) {
        double v = 0;
        for (int c = i; c < d; ++c) v += T[(size_t)i * d + c] * t[c];
        out[i] = v;
      }
    } else {  // T^-T P' v
      for (int i = 0; i < d; ++i) {
        double v = t[i];
        for (int l = 0; l < i; ++l) v -= T[(size_t)l * d + i] * out[l];
        out[i] = v / T[(size_t)i * d + i];
      }
    }
  }
}

// Central point: s = -g(s) (minimizer of F(s) + |s|^2/2); closed forms where available.
void central_point(const Cone &K, double *s) {
  const int d = K.dim;
  std::fill(s, s + d, 0.0);
  switch (K.kind) {
    case CONE_NONNEG: std::fill(s, s + d, 1.0); return;
    case CONE_QUAD: s[0] = kSqrt2; return;
    case CONE_PSD:
      for (int j = 0, idx = 0; j < K.ord; idx += K.ord - j, ++j) s[idx] = 1;
      return;
    default: break;
  }
  if (K.kind == CONE_EXP) s[0] = 1.3, s[1] = 0.8, s[2] = -0.8;
  else s[0] = s[1] = 1.0;
  Vec g(d), H((size_t)d * d), R, step(d), t(d);
  for (int it = 0; it < 50; ++it) {  // damped Newton on F(s) + |s|^2/2, Hessian R R' + I
    barrier_grad(K, s, g.data());
    int k = barrier_factor(K, s, R);
    for (int j = 0; j < d; ++j)
      for (int i = 0; i < d; ++i) {
        double v = (i == j) ? 1.0 : 0.0;
        for (int l = 0; l < k; ++l) v += R[(size_t)l * d + i] * R[(size_t)l * d + j];
        H[i + j * d] = v;
      }
    for (int i = 0; i < d; ++i) g[i] += s[i];
    if (norm_inf(g) < 1e-15 || !spd_inverse(d, H)) break;
    for (int i = 0; i < d; ++i) step[i] = -dot(&H[(size_t)i * d], g.data(), d);
    double a = 1;
    for (;; a *= 0.5) {
      for (int i = 0; i < d; ++i) t[i] = s[i] + a * step[i];
      if (in_primal(K, t.data())) break;
      if (a < 1e-10) return;
    }
    std::copy(t.begin(), t.end(), s);
  }
}

// ---------------------------------------- the solver ----------------------------------------

struct Point {
  Vec x, y, z, s;
  double tau = 1, kap = 1;
};

// r = r + ca * a + cb * b
void axpy_point(Point &r, const Point &a, double ca, const Point &b, double cb) {
  auto f = [](Vec &o, const Vec &u, double cu, const Vec &v, double cv) {
    for (size_t i = 0; i < o.size(); ++i) o[i] += cu * u[i] + cv * v[i];
  };
  f(r.x, a.x, ca, b.x, cb), f(r.y, a.y, ca, b.y, cb), f(r.z, a.z, ca, b.z, cb);
  f(r.s, a.s, ca, b.s, cb);
  r.tau += ca * a.tau + cb * b.tau;
  r.kap += ca * a.kap + cb * b.kap;
}

class Solver {
 public:
  Solver(const ConicProblem &P, const ConicSettings &S) : P(P), S(S) {}
  int run(ConicResult &res);

 private:
  const ConicProblem &P;
  const ConicSettings &S;
  int n = 0, p = 0, m = 0, N = 0, nu = 0;
  std::vector<Cone> cones;
  std::vector<Scale> scales;  // H(s) = L L' per block at the current iterate
  double rmu = 1;             // sqrt(mu) at the current iterate
  Vec K, Kf;                  // scaled KKT matrix and factorization of a regularized copy
  std::vector<int> ipiv;
  Vec d1;                     // KKT solution (x, y, z) for rhs [-c; b; h]
  Vec rx, ry, rz;
  double rt = 0;

  Vec mat(const Vec &M, int rows, const Vec &v) const {
    Vec r(rows, 0.0);
    for (int i = 0; i < rows; ++i) r[i] = dot(&M[(size_t)i * n], v.data(), n);
    return r;
  }
  Vec matT(const Vec &M, int rows, const Vec &v) const {
    Vec r(n, 0.0);
    for (int i = 0; i < rows; ++i)
      if (v[i] != 0)
        for (int j = 0; j < n; ++j) r[j] += M[(size_t)i * n + j] * v[i];
    return r;
  }
  void apply(int mode, const double *in, double *out) const {  // block-diagonal L, L', L^-1
    for (size_t k = 0; k < cones.size(); ++k)
      apply_scale(cones[k], scales[k], mode, in + cones[k].off, out + cones[k].off);
  }
  void residuals(const Point &q);
  double mu_of(const Point &q) const { return (dot(q.s, q.z) + q.tau * q.kap) / (nu + 1); }
  double proximity(const Point &q) const;
  bool factor(const Point &q, double mu);
  void kkt_solve(Vec &rhs, const Vec *rs = nullptr) const;
  Point direction(const Point &q, double eta, const Vec &rs, double rk) const;
};

void Solver::residuals(const Point &q) {
  rx = matT(P.A, p, q.y);
  Vec gz = matT(P.G, m, q.z);
  for (int j = 0; j < n; ++j) rx[j] += gz[j] + P.c[j] * q.tau;
  ry = mat(P.A, p, q.x);
  for (int i = 0; i < p; ++i) ry[i] = -ry[i] + P.b[i] * q.tau;
  rz = mat(P.G, m, q.x);
  for (int i = 0; i < m; ++i) rz[i] = -rz[i] + P.h[i] * q.tau - q.s[i];
  rt = -dot(P.c, q.x) - dot(P.b, q.y) - dot(P.h, q.z) - q.kap;
}

// Largest per-block proximity ||L^-1 (z + mu g(s))|| / mu = ||z + mu g||_{H^-1} / mu, and
// |tau kappa / mu - 1|; infinity unless the point is strictly inside the cones.
double Solver::proximity(const Point &q) const {
  if (!(q.tau > 0 && q.kap > 0)) return kInf;
  double mu = mu_of(q);
  if (!(mu > 0)) return kInf;
  double prox = std::fabs(q.tau * q.kap / mu - 1);
  Vec g, t;
  Scale sc;
  for (const Cone &C : cones) {
    const double *s = &q.s[C.off], *z = &q.z[C.off];
    if (!in_primal(C, s) || !in_dual(C, z)) return kInf;
    if (C.kind == CONE_NONNEG) {
      for (int i = 0; i < C.dim; ++i) prox = std::max(prox, std::fabs(s[i] * z[i] / mu - 1));
      continue;
    }
    g.resize(C.dim), t.resize(C.dim);
    barrier_grad(C, s, g.data());
    for (int i = 0; i < C.dim; ++i) g[i] = z[i] + mu * g[i];
    if (!make_scale(C, s, sc)) return kInf;
    apply_scale(C, sc, APPLY_LINV, g.data(), t.data());
    double v = norm(t) / mu;
    if (!(v == v)) return kInf;
    prox = std::max(prox, v);
  }
  return prox;
}

// Scaled KKT matrix [[0, A', Gs'], [A, 0, 0], [Gs, 0, -I]] with Gs = sqrt(mu) L' G, i.e. the
// system [[0, A', G'], [A, 0, 0], [G, 0, -W^-1]] for W = mu H(s) = (sqrt(mu) L)(sqrt(mu) L)'
// in the variable v = (sqrt(mu) L)^-1 dz. A slightly regularized copy is factorized (LDL'),
// with iterative refinement against the exact matrix.
bool Solver::factor(const Point &q, double mu) {
  scales.resize(cones.size());
  for (size_t k = 0; k < cones.size(); ++k)
    if (!make_scale(cones[k], &q.s[cones[k].off], scales[k])) return false;
  rmu = std::sqrt(mu);
  K.assign((size_t)N * N, 0.0);
  auto at = [&](int i, int j) -> double & { return K[(size_t)i + (size_t)j * N]; };
  double scale = 1;
  for (int i = 0; i < p; ++i)
    for (int j = 0; j < n; ++j) {
      double v = P.A[(size_t)i * n + j];
      at(j, n + i) = at(n + i, j) = v;
      scale = std::max(scale, std::fabs(v));
    }
  Vec col(m), scol(m);
  for (int j = 0; j < n; ++j) {
    for (int i = 0; i < m; ++i) col[i] = P.G[(size_t)i * n + j];
    apply(APPLY_LT, col.data(), scol.data());
    for (int i = 0; i < m; ++i) {
      double v = rmu * scol[i];
      at(j, n + p + i) = at(n + p + i, j) = v;
      scale = std::max(scale, std::fabs(v));
    }
  }
  for (int i = 0; i < m; ++i) at(n + p + i, n + p + i) = -1;
  double reg = 1e-11 * scale;
  Kf = K;
  for (int i = 0; i < n + p; ++i) Kf[(size_t)i * N + i] += (i < n ? reg : -reg);
  ipiv.assign(N, 0);
  if (N == 0) return true;
  int info = 0, lwork = -1;
  double wq = 0;
  dsytrf_("L", &N, Kf.data(), &N, ipiv.data(), &wq, &lwork, &info, 1);
  lwork = std::max(1, (int)wq);
  Vec work(lwork);
  dsytrf_("L", &N, Kf.data(), &N, ipiv.data(), work.data(), &lwork, &info, 1);
  return info == 0;
}

// Solve the KKT system for the unscaled rhs (x, y, r) with the z row G dx - W^-1 dz = r - W^-1 rs
// (rs optional); returns (dx, dy, dz). Scaled z row: sqrt(mu) L' r - L^-1 rs / sqrt(mu).
void Solver::kkt_solve(Vec &rhs, const Vec *rs) const {
  if (N == 0) return;
  Vec t(m), u(m);
  apply(APPLY_LT, &rhs[n + p], t.data());
  if (rs) apply(APPLY_LINV, rs->data(), u.data());
  for (int i = 0; i < m; ++i) rhs[n + p + i] = rmu * t[i] - (rs ? u[i] / rmu : 0.0);
  const int one = 1;
  int info = 0;
  Vec sol = rhs, r(N), best;
  double rhsn = norm_inf(rhs), bestres = kInf;
  dsytrs_("L", &N, &one, Kf.data(), &N, ipiv.data(), sol.data(), &N, &info, 1);
  for (int it = 0; it < 10; ++it) {
    r = rhs;
    for (int j = 0; j < N; ++j) {
      double v = sol[j];
      if (v == 0) continue;
      const double *c = &K[(size_t)j * N];
      for (int i = 0; i < N; ++i) r[i] -= c[i] * v;
    }
    double rn = norm_inf(r);
    if (!(rn < bestres)) break;  // refinement stopped helping
    bestres = rn, best = sol;
    if (rn <= 1e-15 * (1 + rhsn)) break;
    dsytrs_("L", &N, &one, Kf.data(), &N, ipiv.data(), r.data(), &N, &info, 1);
    for (int i = 0; i < N; ++i) sol[i] += r[i];
  }
  rhs = best;
  apply(APPLY_L, &best[n + p], t.data());
  for (int i = 0; i < m; ++i) rhs[n + p + i] = rmu * t[i];
}

// Newton direction: linear residuals scaled by -eta, dz + mu H ds = rs, kap dtau + tau dkap = rk.
// Solved as d = d2 + dtau d1 with the tau equation eliminated last.
Point Solver::direction(const Point &q, double eta, const Vec &rs, double rk) const {
  Vec rhs(N);
  for (int j = 0; j < n; ++j) rhs[j] = -eta * rx[j];
  for (int i = 0; i < p; ++i) rhs[n + i] = eta * ry[i];
  for (int i = 0; i < m; ++i) rhs[n + p + i] = eta * rz[i];
  kkt_solve(rhs, &rs);
  const double *x2 = rhs.data(), *y2 = x2 + n, *z2 = y2 + p;
  const double *x1 = d1.data(), *y1 = x1 + n, *z1 = y1 + p;
  double num = -eta * rt + dot(P.c.data(), x2, n) + dot(P.b.data(), y2, p) +
               dot(P.h.data(), z2, m) + rk / q.tau;
  double den = q.kap / q.tau - dot(P.c.data(), x1, n) - dot(P.b.data(), y1, p) -
               dot(P.h.data(), z1, m);
  Point d;
  d.tau = num / den;
  d.x.assign(x2, x2 + n), d.y.assign(y2, y2 + p), d.z.assign(z2, z2 + m);
  for (int j = 0; j < n; ++j) d.x[j] += d.tau * x1[j];
  for (int i = 0; i < p; ++i) d.y[i] += d.tau * y1[i];
  for (int i = 0; i < m; ++i) d.z[i] += d.tau * z1[i];
  d.s = mat(P.G, m, d.x);  // ds from the linear equation, so residuals shrink exactly
  for (int i = 0; i < m; ++i) d.s[i] = -d.s[i] + P.h[i] * d.tau + eta * rz[i];
  d.kap = (rk - q.kap * d.tau) / q.tau;
  return d;
}

int Solver::run(ConicResult &res) {
  n = P.n, p = P.p, m = P.m, N = n + p + m;
  auto say = [&](const char *msg) {
    if (S.log) S.log(msg);
  };
  res = ConicResult();
  res.x.assign(std::max(n, 0), 0.0), res.y.assign(std::max(p, 0), 0.0);
  res.z.assign(std::max(m, 0), 0.0), res.s.assign(std::max(m, 0), 0.0);
  int off = 0;
  for (const ConeBlock &B : P.cones) {
    Cone C{B.kind, B.dim, off, B.dim, B.alpha};
    if (B.kind == CONE_PSD) C.dim = B.dim * (B.dim + 1) / 2;
    bool bad = B.kind < CONE_NONNEG || B.kind > CONE_POW || B.dim < 0 ||
               (B.kind == CONE_EXP && B.dim != 3) || (B.kind == CONE_QUAD && B.dim < 1) ||
               (B.kind == CONE_POW && (B.dim < 3 || !(B.alpha > 0 && B.alpha < 1)));
    if (bad) {
      say("conic_solve: invalid cone block");
      return res.status = CONIC_UNKNOWN;
    }
    if (C.dim == 0) continue;
    cones.push_back(C);
    off += C.dim;
    nu += cone_nu(C);
  }
  if (n < 0 || p < 0 || m < 0 || off != m || (int)P.c.size() != n ||
      P.A.size() != (size_t)p * n || (int)P.b.size() != p || P.G.size() != (size_t)m * n ||
      (int)P.h.size() != m) {
    say("conic_solve: inconsistent problem dimensions");
    return res.status = CONIC_UNKNOWN;
  }

  Point q;
  q.x.assign(n, 0.0), q.y.assign(p, 0.0), q.s.assign(m, 0.0);
  for (const Cone &C : cones) central_point(C, &q.s[C.off]);
  q.z = q.s;

  const double nb = norm(P.b), nh = norm(P.h), nc = norm(P.c);
  const double beta = 0.4;  // neighbourhood size (per block)
  static const double alphas[] = {0.9999, 0.999, 0.995, 0.99, 0.98, 0.97, 0.95, 0.93,
                                  0.9,    0.85,  0.8,   0.75, 0.7,  0.65, 0.6,  0.5,
                                  0.4,    0.3,   0.2,   0.1,  0.05, 0.02, 0.01, 0.0};
  const double loose = 1e-6;  // acceptance when progress stalls close to the optimum
  say("iter  pobj             dobj             mu        pres      dres      gap       step");
  int status = CONIC_UNKNOWN, iter = 0, stall = 0;
  double last_step = 0;
  for (;; ++iter) {
    residuals(q);
    double mu = mu_of(q);
    double pobj = dot(P.c, q.x) / q.tau, dobj = -(dot(P.b, q.y) + dot(P.h, q.z)) / q.tau;
    double pres = std::max(norm(ry) / (1 + nb), norm(rz) / (1 + nh)) / q.tau;
    Vec aty = matT(P.A, p, q.y), gtz = matT(P.G, m, q.z), t(n);
    for (int j = 0; j < n; ++j) t[j] = aty[j] + gtz[j];
    double dres = norm(rx) / q.tau / (1 + nc);
    double gap = std::fabs(pobj - dobj) / std::max(1.0, std::fabs(pobj));
    // infeasibility certificates: (y, z) with b'y + h'z < 0, A'y + G'z ~ 0; x with c'x < 0,
    // Ax ~ 0, Gx + s ~ 0
    double byhz = dot(P.b, q.y) + dot(P.h, q.z), cx = dot(P.c, q.x), pinf = kInf, dinf = kInf;
    if (byhz < 0) pinf = norm(t) / -byhz;
    if (cx < 0) {
      Vec ax = mat(P.A, p, q.x), gx = mat(P.G, m, q.x);
      for (int i = 0; i < m; ++i) gx[i] += q.s[i];
      dinf = std::max(norm(ax), norm(gx)) / -cx;
    }
    if (S.log) {
      char buf[200];
      std::snprintf(buf, sizeof buf, "%4d %+.9e %+.9e %.2e  %.2e  %.2e  %.2e  %.4f", iter, pobj,
                    dobj, mu, pres, dres, gap, last_step);
      S.log(buf);
    }
    if (iter > 0 && S.callback && S.callback(iter, pobj, dobj, mu) != 0) {
      status = CONIC_USER_BREAK;
      break;
    }
    if (pres <= S.tol_pfeas && dres <= S.tol_dfeas && gap <= S.tol_rgap) {
      status = CONIC_OPTIMAL;
      break;
    }
    double tinf = std::max(S.tol_infeas, 1e-13);
    if (pinf <= tinf) { status = CONIC_PRIMAL_INFEASIBLE; break; }
    if (dinf <= tinf) { status = CONIC_DUAL_INFEASIBLE; break; }
    if (iter >= S.max_iter || stall >= 3) {
      if (pres <= loose && dres <= loose && gap <= loose) status = CONIC_OPTIMAL;
      else if (pinf <= loose && q.tau < q.kap) status = CONIC_PRIMAL_INFEASIBLE;
      else if (dinf <= loose && q.tau < q.kap) status = CONIC_DUAL_INFEASIBLE;
      if (status == CONIC_UNKNOWN) say(iter >= S.max_iter ? "iteration limit" : "no progress");
      break;
    }

    // ---- Newton step: predictor and centering directions from one factorization ----
    if (!factor(q, mu)) {
      ++stall;
      continue;
    }
    d1.assign(N, 0.0);
    for (int j = 0; j < n; ++j) d1[j] = -P.c[j];
    for (int i = 0; i < p; ++i) d1[n + i] = P.b[i];
    for (int i = 0; i < m; ++i) d1[n + p + i] = P.h[i];
    kkt_solve(d1);
    Vec rs(m), g(m);
    for (const Cone &C : cones) barrier_grad(C, &q.s[C.off], &g[C.off]);
    for (int i = 0; i < m; ++i) rs[i] = -q.z[i];
    Point da = direction(q, 1.0, rs, -q.tau * q.kap);
    for (int i = 0; i < m; ++i) rs[i] = -(q.z[i] + mu * g[i]);
    Point dc = direction(q, 0.0, rs, mu - q.tau * q.kap);
    // second-order term of the central path along the predictor: z'' + mu H s'' = 2 mu H s' -
    // mu D3F[s', s'] (third derivative by central differences of g inside the Dikin ellipsoid)
    Point d2;
    {
      Vec gp, gm, t1, t2, sp, sm;
      for (size_t k = 0; k < cones.size(); ++k) {
        const Cone &C = cones[k];
        const double *u = &da.s[C.off], *s0 = &q.s[C.off];
        t1.resize(C.dim), t2.resize(C.dim), gp.resize(C.dim), gm.resize(C.dim);
        sp.resize(C.dim), sm.resize(C.dim);
        apply_scale(C, scales[k], APPLY_LT, u, t1.data());
        apply_scale(C, scales[k], APPLY_L, t1.data(), t2.data());  // H u
        double un = norm(t1), eps = un > 0 ? 1e-3 / un : 0;
        for (int i = 0; i < C.dim; ++i) sp[i] = s0[i] + eps * u[i], sm[i] = s0[i] - eps * u[i];
        if (un > 0) {
          barrier_grad(C, sp.data(), gp.data());
          barrier_grad(C, sm.data(), gm.data());
        }
        for (int i = 0; i < C.dim; ++i) {
          double third = un > 0 ? (gp[i] - 2 * g[C.off + i] + gm[i]) / (eps * eps) : 0.0;
          rs[C.off + i] = 2 * mu * t2[i] - mu * third;
        }
      }
      d2 = direction(q, 0.0, rs, -2 * da.tau * da.kap);
    }
    // largest predictor weight a whose combined step q + a da + (1 - a) dc stays central
    bool moved = false;
    for (double a : alphas) {
      Point t = q;
      axpy_point(t, da, a, dc, 1 - a);
      axpy_point(t, d2, 0.5 * a * a, d2, 0.0);
      if (proximity(t) <= beta) {
        q = t, moved = true, last_step = a;
        break;
      }
    }
    if (!moved) {  // damped pure centering
      double p0 = proximity(q);
      for (double a = 0.5; a > 1e-4 && !moved; a *= 0.5) {
        Point t = q;
        axpy_point(t, dc, a, dc, 0.0);
        if (proximity(t) < p0) q = t, moved = true, last_step = 0;
      }
    }
    stall = (!moved || last_step < 1e-3) ? stall + 1 : 0;
  }

  res.status = status;
  res.iterations = iter;
  if (status == CONIC_PRIMAL_INFEASIBLE) {
    double sc = -(dot(P.b, q.y) + dot(P.h, q.z));
    for (int i = 0; i < p; ++i) res.y[i] = q.y[i] / sc;
    for (int i = 0; i < m; ++i) res.z[i] = q.z[i] / sc;
    res.pobj = res.dobj = kInf;
  } else if (status == CONIC_DUAL_INFEASIBLE) {
    double sc = -dot(P.c, q.x);
    for (int j = 0; j < n; ++j) res.x[j] = q.x[j] / sc;
    for (int i = 0; i < m; ++i) res.s[i] = q.s[i] / sc;
    res.pobj = res.dobj = -kInf;
  } else {
    for (int j = 0; j < n; ++j) res.x[j] = q.x[j] / q.tau;
    for (int i = 0; i < p; ++i) res.y[i] = q.y[i] / q.tau;
    for (int i = 0; i < m; ++i) res.z[i] = q.z[i] / q.tau, res.s[i] = q.s[i] / q.tau;
    res.pobj = dot(P.c, res.x);
    res.dobj = -(dot(P.b, res.y) + dot(P.h, res.z));
  }
  return status;
}

}  // namespace

int conic_solve(const ConicProblem &prob, const ConicSettings &set, ConicResult &res) {
  Solver solver(prob, set);
  return solver.run(res);
}
