using System.Linq;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace evnerel
{
    /// <summary>
    /// This class provides a high level interface to the BLAS library.
    /// </summary>
    public sealed class LinAlg
    {
        /// <summary>
        /// One static Env is created when LinAlg is first used and is shared by every LinAlg call.
        /// </summary>
        private static Env env = new Env();

        ///<summary>
        /// Computes
        /// \[
        /// y \leftarrow \alpha x + y
        /// \]
        /// where \(x\) is a vector.
        /// </summary>
        public static void axpy(int n,
                 double        alpha,
                 double[]      x,
                 double[]      y)
        {
            // Arguments are forwarded unchanged, with no length checks in this method; y is
            // updated in place, e.g. n=2, alpha=2, x={1,1}, y={3,4} gives y={5,6}.
            env.axpy(n,alpha,x,y);
        }

        /// <summary>
        /// Returns \(x^T y\) where \(x\) and \(y\) are vectors.
        /// </summary>
        public static double dot(int      n,
                double[] x,
                double[] y)
        {
            double r;
            
            // The dot product is returned through r; e.g. x={1,2}, y={3,4} with n=2 gives 11.
            env.dot(n,x,y,out r);
            return r;
        }

        /// <summary>
        /// Computes
        /// \[
        /// y \leftarrow \alpha * o(a) * x + \beta *  y,
        /// \]
        /// where \(o(a)\) is either \(a\), \(a^T\) or a matrix constructed from the
        /// vector n given by 
        /// \[
        /// o(a)_{ij} = \begin{cases}
        ///  a_{j} \quad \mathrm{if} i = j  \\
        ///  0 \quad \mathrm{otherwise}
        /// \end{cases}
        /// \].
        /// </summary>
        public static void gemv(transpose transa,
                int       m,
	            int       n,
	            double alpha,
	            double[]  a,
	            double[]  x,
	            double beta,
	            double[]  y)
        {
            // With transa selecting a or its transpose, y must hold at least as many entries as
            // o(a) has rows.
            env.gemv(transa,m,n,alpha,a,x,beta,y);
        }

        /// <summary>
        /// Computes
        ///  \[
        ///  C \leftarrow \alpha * o(A) * o(B) + \beta * C 
        ///  \]
        ///  where \(o(A)\) is either \(A\) or \(A^T\).
        /// </summary>
        public static void gemm(transpose transa,
                transpose transb,
                int       m,
                int       n,
	            int       k,
	            double alpha,
	            double[]  a,
	            double[]  b,
	            double beta,
				double[]  c)
        {
            // From the formula, o(A) is m by k, o(B) is k by n and C is m by n; e.g. m=2, n=3, k=4
            // needs 8 entries in a, 12 in b and 6 in c.
            env.gemm(transa,transb,m,n,k,alpha,a,b,beta,c);
        }

        /// <summary>
        /// Computes
        /// \[
        /// C \leftarrow \alpha * o(A) * o(A)^T + \beta * C,
        /// \]
        /// which updates the upper or lower triangular part of \(C\).
        /// </summary>
        public static void syrk(uplo      ul,
                transpose transa,
	            int       n,
	            int       k,
	            double alpha,
	            double[]  a,
	            double beta,
				double[]  c)
        {
            // C is n by n and o(A) is n by k; only the triangle selected by ul is updated, so the
            // other triangle of c keeps its old values.
            env.syrk(ul,transa,n,k,alpha,a,beta,c);
        }

        /// <summary>
        /// Computes the eigenvalue decomposition of a symmetric matrix
        /// \[
        /// A = Q * diag(w) * Q^T,
        /// \]
        /// </summary>
        public static void syeig(uplo      ul,
               int       n,
	           double[]  a,
	           double[]  w)
        {
            // From A = Q * diag(w) * Q^T, a is n by n and w receives n eigenvalues.
            env.syeig(ul,n,a,w);
        }

        /// <summary>
        /// Computes the eigenvalue decomposition of a symmetric matrix
        /// </summary>
        public static void syevd(uplo      ul,
	           int       n,
	           double[]  a,
	           double[]  w)
        {
            // Same shapes as syeig: a holds n*n entries and w receives n values.
            env.syevd(ul,n,a,w);
        }

        /// <summary>
        /// Computes the Cholesky factorization of a symmetric matrix \(A\).
        /// </summary>
        public static void potrf(uplo      ul,
	           int       n,
	           double[]  a)
        {
            // a holds an n by n matrix, i.e. n*n entries; ul selects which triangle is used.
            env.potrf(ul,n,a);
        }


    }
}
