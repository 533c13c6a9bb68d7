// Stand-in for the native optimizer library: the environment, its licence settings (stored, never
// checked) and the linear algebra routines, handed on to BLAS and LAPACK.
#include <cstdint>
#include <cstring>
#include <string>
#include <vector>
#include "task.h"

extern "C" {
void daxpy_(const int *n, const double *alpha, const double *x, const int *incx, double *y, const int *incy);
double ddot_(const int *n, const double *x, const int *incx, const double *y, const int *incy);
void dgemv_(const char *trans, const int *m, const int *n, const double *alpha, const double *a, const int *lda,
            const double *x, const int *incx, const double *beta, double *y, const int *incy);
void dgemm_(const char *ta, const char *tb, const int *m, const int *n, const int *k, const double *alpha, const double *a,
            const int *lda, const double *b, const int *ldb, const double *beta, double *c, const int *ldc);
void dsyrk_(const char *uplo, const char *trans, const int *n, const int *k, const double *alpha, const double *a,
            const int *lda, const double *beta, double *c, const int *ldc);
void dsyev_(const char *jobz, const char *uplo, const int *n, double *a, const int *lda, double *w, double *work,
            const int *lwork, int *info);
void dsyevd_(const char *jobz, const char *uplo, const int *n, double *a, const int *lda, double *w, double *work,
             const int *lwork, int *iwork, const int *liwork, int *info);
void dpotrf_(const char *uplo, const int *n, double *a, const int *lda, int *info);
}

static int env_error(Env *env, int code, const std::string &msg) {
  env->lasterr = msg;
  return code;
}

static const char *ul(int u) { return u == UPLO_UP ? "U" : "L"; }
static const char *tr(int t) { return t == TRANSPOSE_YES ? "T" : "N"; }

API int MSK_XX_makeenv(Env **env) { *env = new Env(); return RESCODE_OK; }
API int MSK_XX_deleteenv(Env **env) { delete *env; *env = nullptr; return RESCODE_OK; }

API int MSK_XX_getenvlasterror(Env *env, uint64_t maxlen, char *msg) {
  size_t n = std::min<size_t>(maxlen - 1, env->lasterr.size());
  memcpy(msg, env->lasterr.data(), n);
  msg[n] = 0;
  return RESCODE_OK;
}

API int MSK_XX_getversion(int *major, int *minor, int *revision) { *major = 9; *minor = 3; *revision = 0; return RESCODE_OK; }

API int MSK_XX_putlicensewait(Env *env, int licwait) { env->licwait = licwait; return RESCODE_OK; }
API int MSK_XX_putlicensepath(Env *env, const char *path) { env->licpath = path; return RESCODE_OK; }

// A licence code is 36 numbers; it is kept as given.
API int MSK_XX_putlicensecode(Env *env, const int *code) {
  if (!code) return env_error(env, RESCODE_ERR_NULL_POINTER, "No licence code given");
  env->liccode.assign(code, code + 36);
  return RESCODE_OK;
}

static const int one = 1;

API int MSK_XX_axpy(Env *env, int n, double alpha, const double *x, double *y) { daxpy_(&n, &alpha, x, &one, y, &one); return RESCODE_OK; }
API int MSK_XX_dot(Env *env, int n, const double *x, const double *y, double *xty) { *xty = ddot_(&n, x, &one, y, &one); return RESCODE_OK; }

API int MSK_XX_gemv(Env *env, int transa, int m, int n, double alpha, const double *a, const double *x, double beta, double *y) {
  int lda = m > 1 ? m : 1;
  dgemv_(tr(transa), &m, &n, &alpha, a, &lda, x, &one, &beta, y, &one);
  return RESCODE_OK;
}

API int MSK_XX_gemm(Env *env, int ta, int tb, int m, int n, int k, double alpha, const double *a, const double *b, double beta, double *c) {
  int lda = ta == TRANSPOSE_YES ? k : m, ldb = tb == TRANSPOSE_YES ? n : k, ldc = m;
  lda = lda > 1 ? lda : 1; ldb = ldb > 1 ? ldb : 1; ldc = ldc > 1 ? ldc : 1;
  dgemm_(tr(ta), tr(tb), &m, &n, &k, &alpha, a, &lda, b, &ldb, &beta, c, &ldc);
  return RESCODE_OK;
}

API int MSK_XX_syrk(Env *env, int u, int trans, int n, int k, double alpha, const double *a, double beta, double *c) {
  int lda = trans == TRANSPOSE_YES ? k : n, ldc = n > 1 ? n : 1;
  lda = lda > 1 ? lda : 1;
  dsyrk_(ul(u), tr(trans), &n, &k, &alpha, a, &lda, &beta, c, &ldc);
  return RESCODE_OK;
}

// Eigenvalues only; a is left as LAPACK leaves it.
API int MSK_XX_syeig(Env *env, int u, int n, const double *a, double *w) {
  std::vector<double> b(a, a + (size_t)n * n), work(std::max(1, 3 * n));
  int lda = n > 1 ? n : 1, lwork = (int)work.size(), info = 0;
  dsyev_("N", ul(u), &n, b.data(), &lda, w, work.data(), &lwork, &info);
  return info == 0 ? RESCODE_OK : env_error(env, RESCODE_ERR_DATA, "The eigenvalue computation failed");
}

// Eigenvalues into w and eigenvectors, column by column, into a.
API int MSK_XX_syevd(Env *env, int u, int n, double *a, double *w) {
  int lda = n > 1 ? n : 1, lwork = 1 + 6 * n + 2 * n * n, liwork = 3 + 5 * n, info = 0;
  std::vector<double> work(lwork);
  std::vector<int> iwork(liwork);
  dsyevd_("V", ul(u), &n, a, &lda, w, work.data(), &lwork, iwork.data(), &liwork, &info);
  return info == 0 ? RESCODE_OK : env_error(env, RESCODE_ERR_DATA, "The eigenvalue computation failed");
}

API int MSK_XX_potrf(Env *env, int u, int n, double *a) {
  int lda = n > 1 ? n : 1, info = 0;
  dpotrf_(ul(u), &n, a, &lda, &info);
  return info == 0 ? RESCODE_OK : env_error(env, RESCODE_ERR_DATA, "The matrix is not positive definite");
}
