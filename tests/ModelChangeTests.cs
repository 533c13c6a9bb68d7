/*
 * Changes a model between solves and drives the solver controls around those solves. Each test
 * builds a small model, solves it, changes one thing and solves again to check the new optimum.
 * Several tests start from Knapsack, whose known optima of 14 (integer) and 15.25 (continuous)
 * make each change visible in the objective value. Parameters are checked through solves and
 * through their index and slice views. Two checks drive the expression code evaluator and the code
 * optimizer directly on hand-filled work stacks. Tolerance gives the array comparisons an absolute
 * slack of 1e-5.
 */
using System;
using System.IO;
using evnerel.fusion;
using Xunit;

namespace evnerel.Tests
{
    // Integer variables, parameters, updates, removal, initial solution, clone (F8-F12), and solver
    // parameters, information, callbacks, log, files and remote solve in models (F13-F16).
    public class ModelChangeTests
    {
        // Knapsack: max 10a + 7b + 4c, 5a + 4b + 3c <= 8, a + b + c <= 2, a, b, c in [0, 1]:
        // (1, 0, 1) with 14 if integer, 15.25 if not.
        static Model Knapsack(bool integer, out Variable x)
        {
            // Every caller wraps the returned model in a using block; x is handed out so tests can
            // read levels and switch the integrality of all three entries.
            Model M = new Model("knapsack");
            RangeDomain dom = Domain.InRange(0.0, 1.0);
            // The same [0, 1] range serves both cases, and Integral() turns it into the integer
            // domain, so the relaxation and the integer program differ only here.
            x = M.Variable("x", 3, integer ? dom.Integral() : dom);
            // Weights 5, 4, 3 against capacity 8 rule out (1, 1, 0) at weight 9, which leaves (1,
            // 0, 1) at weight 8 as the best integer choice.
            M.Constraint(new ExprInner(x, new double[] { 5, 4, 3 }), Domain.LessThan(8.0));
            M.Constraint(new ExprInner(x, new double[] { 1, 1, 1 }), Domain.LessThan(2.0));
            M.Objective(ObjectiveSense.Maximize, new ExprInner(x, new double[] { 10, 7, 4 }));
            return M;
        }

        [Fact]
        public void F8_IntegerVariables()
        {
            Variable x;
            using (Model M = Knapsack(true, out x))
            {
                M.Solve();
                // An integer solve fills only the integer solution, so the dual solution and the
                // interior solution stay undefined.
                Assert.Equal(SolutionStatus.Optimal, M.GetPrimalSolutionStatus());
                Assert.Equal(SolutionStatus.Undefined, M.GetDualSolutionStatus());
                Assert.Equal(SolutionStatus.Undefined, M.GetPrimalSolutionStatus(SolutionType.Interior));
                Assert.Equal(14.0, M.PrimalObjValue(), 6);
                Assert.Equal(new double[] { 1, 0, 1 }, x.Level());
                // Relaxing x gives a = 1, then b = 0.75 from the remaining capacity 3 over weight
                // 4, and c = 0, so 10 + 5.25 = 15.25; restoring integrality brings back 14.
                x.MakeContinuous();
                M.Solve();
                Assert.Equal(15.25, M.PrimalObjValue(), 5);
                x.MakeInteger();
                M.Solve();
                Assert.Equal(14.0, M.PrimalObjValue(), 6);
            }
        }

        [Fact]
        public void F9_Parameters()
        {
            using (Model M = new Model())
            {
                // q has no size and takes scalar values; a and b have size 1 and are stacked into
                // the cost vector (a, b).
                Parameter a = M.Parameter("a", 1), b = M.Parameter("b", 1), q = M.Parameter("q");
                Variable x = M.Variable("x", 2, Domain.GreaterThan(0.0));
                // The row reads x0 + x1 - q >= 0, so q sets the total that x must reach.
                M.Constraint(new ExprWSum(new Expression[] { new ExprInner(x, new double[] { 1, 1 }), new ExprParameter(q) }, new double[] { 1, -1 }),
                             Domain.GreaterThan(0.0));
                M.Objective(ObjectiveSense.Minimize, new ExprDotParam(Param.Vstack(a, b), x));
                a.SetValue(1.0); b.SetValue(2.0); q.SetValue(3.0);
                // With costs (1, 2) the cheaper x0 carries the whole demand 3, so x = (3, 0) and
                // the objective is 3.
                M.Solve();
                Assert.Equal(new double[] { 3, 0 }, x.Level(), new Tolerance());
                Assert.Equal(3.0, M.PrimalObjValue(), 5);
                // b is set from a one-element array, which fits its size 1; x1 is now the cheaper
                // entry, so x = (0, 4) with objective 1 * 4 = 4.
                a.SetValue(3.0); b.SetValue(new double[] { 1.0 }); q.SetValue(4.0);
                M.Solve();
                Assert.Equal(new double[] { 0, 4 }, x.Level(), new Tolerance());
                Assert.Equal(4.0, M.PrimalObjValue(), 5);
                Assert.True(M.HasParameter("q"));
                Assert.Same(q, M.GetParameter("q"));
                // a has size 1, so a two-element value raises LengthError, and reusing the name a
                // for a new parameter raises NameError.
                Assert.Throws<LengthError>(() => a.SetValue(new double[] { 1, 2 }));
                Assert.Throws<NameError>(() => M.Parameter("a", 2));
            }
            // P = [1 2 3; 4 5 6], S holds only its 6, R(i,j,k) = 10 + 12i + 4j + k, p = 5; x, y, z fixed to (1,2), (3,4), (5,6).
            using (Model M = new Model())
            {
                Parameter P = M.Parameter("P", 2, 3), R = M.Parameter("R", 2, 3, 4), p = M.Parameter("p"), Q = M.Parameter("Q", 2, 2);
                Parameter S = M.Parameter("S", new int[] { 2, 3 }, new int[,] { { 1, 2 } });
                P.SetValue(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } });
                S.SetValue(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } });
                double[] r = new double[24];
                for (int i = 0; i < 24; ++i)
                    r[i] = 10 + i;
                R.SetValue(r);
                p.SetValue(5.0);
                Q.SetValue(new double[,] { { 1, 2 }, { 3, 4 } });
                // Indexing the dense P and the sparse S at (1, 2) must give the same single value,
                // because that is the entry S keeps.
                foreach (Parameter T in new[] { P, S })
                    Assert.Equal(new double[] { 6 }, ((Parameter)((ParameterImpl)T).Index(new int[] { 1, 2 })).GetValue());
                // The slice keeps i in 0..1, j in 1..2 and k in 1..2; for example, (0, 1, 1) gives
                // 10 + 4 + 1 = 15 and (1, 2, 2) gives 10 + 12 + 8 + 2 = 32.
                Assert.Equal(new double[] { 15, 16, 19, 20, 27, 28, 31, 32 }, R.Slice(new[] { 0, 1, 1 }, new[] { 2, 3, 3 }).GetValue());
                // T holds (0,1,1) and (1,2,2); in the 2x2x3 slice from (0,1,1) they stand at 0 and 6 + 3 + 1.
                long[] tsp = new long[2];
                // GetSp writes the slice's pattern into tsp from position 0, as linear indices of
                // the kept entries within the slice.
                M.Parameter("T", new int[] { 2, 3, 4 }, new int[,] { { 0, 1, 1 }, { 1, 2, 2 } }).Slice(new[] { 0, 1, 1 }, new[] { 2, 3, 4 }).GetSp(tsp, 0);
                Assert.Equal(new long[] { 0, 10 }, tsp);
                Variable x = M.Variable("x", 2, Domain.EqualsTo(new double[] { 1, 2 }));
                Variable y = M.Variable("y", 2, Domain.EqualsTo(new double[] { 3, 4 }));
                Variable z = M.Variable("z", 2, Domain.EqualsTo(new double[] { 5, 6 }));
                // s is fixed to 2 only at element 0; element 1 lies outside its pattern.
                Variable s = M.Variable("s", 2, Domain.EqualsTo(2.0).Sparse(new int[,] { { 0 } }));
                Variable X = M.Variable("X", new int[] { 2, 2 }, Domain.GreaterThan(0.0));
                Variable W = M.Variable("W", new int[] { 2, 2 }, Domain.EqualsTo(1.0).Sparse(new int[,] { { 0, 0 } }));
                // Each row mixes the parameter p or Q with another expression form; every domain
                // except the first is unbounded, so those rows only report levels.
                Constraint[] c = {
                    M.Constraint(new ExprMulScalarConst(0, new ExprMulParamScalar(p, x)), Domain.LessThan(1.0)),
                    M.Constraint(new ExprMulParamScalar(p, new ExprDense(s)), Domain.Unbounded()),
                    M.Constraint(new ExprWSum(new Expression[] { new ExprWSum(new Expression[] { y, z }, new[] { 1.0, 1.0 }), new ExprMulParamScalar(p, x) }, new[] { 1.0, 1.0 }), Domain.Unbounded()),
                    M.Constraint(new ExprMulParamLeft(Q, new ExprCompress(new ExprMulScalarConst(0, X))), Domain.Unbounded()),
                    M.Constraint(new ExprMulDiagLeft(2, 2, new[] { 0 }, new[] { 1 }, new double[] { 1 }, new ExprMulParamScalar(p, W)), Domain.Unbounded()),
                    M.Constraint(new ExprMulDiagLeft(2, 2, new[] { 0 }, new[] { 1 }, new double[] { 1 }, new ExprMulParamScalar(p, new ExprDense(W))), Domain.Unbounded()),
                    M.Constraint(new ExprWSum(new Expression[] { new ExprWSum(new Expression[] { s, s }, new[] { 1.0, 2.0 }), new ExprMulParamScalar(p, x) }, new[] { 1.0, 1.0 }), Domain.Unbounded()),
                };
                M.Solve();
                Assert.Equal(new double[] { 0, 0 }, c[0].Level(), new Tolerance());
                // p times the dense form of s puts 5 * 2 = 10 in element 0 and 0 where s has no
                // entry.
                Assert.Equal(new double[] { 10, 0 }, c[1].Level(), new Tolerance());
                // y + z + 5x = (3 + 5 + 5, 4 + 6 + 10).
                Assert.Equal(new double[] { 13, 20 }, c[2].Level(), new Tolerance());
                // Multiplying X by 0 and compressing leaves no terms, so Q times it is a 2x2 block
                // of zeros.
                Assert.Equal(new double[] { 0, 0, 0, 0 }, c[3].Level(), new Tolerance());
                // Both diagonal products use the single matrix entry (0, 1), which pairs with W(1,
                // 0), an entry W does not hold, so both rows are zero whether W is sparse or made
                // dense.
                Assert.Equal(new double[] { 0, 0 }, c[4].Level(), new Tolerance());
                Assert.Equal(new double[] { 0, 0 }, c[5].Level(), new Tolerance());
                // s + 2s + 5x = (3 * 2 + 5, 0 + 5 * 2).
                Assert.Equal(new double[] { 11, 10 }, c[6].Level(), new Tolerance());
            }
            // D holds only D(0,1) and E only E(0,0), so no diagonal entry of D*E or E*D has a pair.
            foreach (bool left in new[] { true, false })
                using (Model M = new Model())
                {
                    Parameter D = M.Parameter("D", new int[] { 2, 2 }, new int[,] { { 0, 1 } });
                    D.SetValue(new double[,] { { 0, 3 }, { 0, 0 } });
                    Variable E = M.Variable("E", new int[] { 2, 2 }, Domain.EqualsTo(1.0).Sparse(new int[,] { { 0, 0 } }));
                    Constraint c = M.Constraint(left ? new ExprMulParamDiagLeft(D, E) : new ExprMulParamDiagRight(E, D), Domain.Unbounded());
                    M.Solve();
                    Assert.Equal(new double[] { 0, 0 }, c.Level(), new Tolerance());
                }
            // Element 0: CONST 1, NEG gives -3. Element 1 is emitted as CONST 0, CONST 1, MUL and
            // relocated by 2 to CONST 2, CONST 3, MUL, which gives 5 * 7.
            int[] code = new int[10];
            // Each Emit call writes at position n and returns how many ints it used, so n
            // accumulates the code length.
            int n = ExprCode.Emit_constref(code, 0, 1);
            n += ExprCode.Emit_neg(code, n);
            n += ExprCode.Emit_constref(code, n, 0);
            n += ExprCode.Emit_constref(code, n, 1);
            n += ExprCode.Emit_mul(code, n);
            // The span from 4 with length 6 is exactly element 1 in the pointer list {0, 4, 10},
            // so only its constant references move, and element 0 keeps its reference to 1.
            ExprCode.Inplace_relocate(code, 4, 6, 2);
            double[] target = new double[2];
            // The pointer list splits the code into elements [0, 4) and [4, 10), and the
            // references index the constants array; target starts at zero, so it ends up holding
            // each element's value.
            ExprCode.Eval_add_list(code, new[] { 0, 4, 10 }, new double[] { 2, 3, 5, 7 }, target, new double[0], new WorkStack());
            Assert.Equal(new double[] { -3, 35 }, target);
            // The code CONST 5, SUM of 1 folds into the coefficient 5.
            WorkStack rs = new WorkStack();
            // The optimizer evaluates SumOfOne onto rs and is given fresh stacks for its other two
            // arguments.
            new ExprOptimizeCode(new SumOfOne()).Eval(rs, new WorkStack(), new WorkStack());
            rs.Pop_expr();
            // The expected 5 rather than the stored 0 shows that the code's value replaced the
            // coefficient.
            Assert.Equal(5.0, rs.F64[rs.Cof_base]);
        }

        // One element with one term on index 1, coefficient 0 and the code CONST 5, SUM of 1.
        class SumOfOne : BaseExpression
        {
            /// <summary>
            /// The base shape {1} matches the one-dimensional shape of length 1 that Eval writes.
            /// </summary>
            public SumOfOne() : base(new[] { 1 }) { }

            public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
            {
                // As in the WorkStack check of F3, the counts give dimensions, elements and
                // nonzeros, then the sparsity flag; the last argument reserves the two code
                // entries written below.
                rs.Alloc_expr(1, 1, 1, false, 2);
                rs.I32[rs.Shape_base] = 1;
                // Pointers 0 and 1 give element 0 the single term 0.
                rs.I32[rs.Ptr_base] = 0; rs.I32[rs.Ptr_base + 1] = 1;
                rs.I64[rs.Nidxs_base] = 1; rs.F64[rs.Cof_base] = 0;
                // Code pointers 0 and 2 give term 0 both code entries, and each code entry has a
                // matching constant slot from Cconst_base.
                rs.I32[rs.Codeptr_base] = 0; rs.I32[rs.Codeptr_base + 1] = 2;
                rs.I32[rs.Code_base] = BinCodeEnv.CONST; rs.F64[rs.Cconst_base] = 5;
                rs.I32[rs.Code_base + 1] = BinCodeEnv.SUM; rs.F64[rs.Cconst_base + 1] = 1;
            }
        }

        [Fact]
        public void F10_UpdateAndRemove()
        {
            using (Model M = new Model())
            {
                Variable x = M.Variable("x", 2, Domain.GreaterThan(0.0));
                Variable y = M.Variable("y", 1, Domain.InRange(0.0, 1.0));
                Constraint c = M.Constraint("c", new ExprInner(x, new double[] { 1, 2 }), Domain.GreaterThan(2.0));
                M.Objective(ObjectiveSense.Minimize, new ExprWSum(new Expression[] { new ExprInner(x, new double[] { 1, 1 }), new ExprInner(y, new double[] { 1 }) }, new double[] { 1, -1 }));
                // With x0 + 2 x1 >= 2 the cheapest choice is x1 = 1 at cost 1, and y = 1 takes 1
                // off, so x = (0, 1).
                M.Solve();
                Assert.Equal(new double[] { 0, 1 }, x.Level(), new Tolerance());
                // Update with no variable argument replaces the row's whole expression; 2 x0 + x1
                // >= 2 is now met most cheaply by x0 = 1.
                c.Update(new ExprInner(x, new double[] { 2, 1 }));
                M.Solve();
                Assert.Equal(new double[] { 1, 0 }, x.Level(), new Tolerance());
                // Passing x limits the update to x's terms, so the objective becomes 3 x0 + x1 -
                // y; its minimum under 2 x0 + x1 >= 2 is x = (0, 2) with y = 1, giving 2 - 1 = 1.
                M.UpdateObjective(new ExprInner(x, new double[] { 3, 1 }), x);
                M.Solve();
                Assert.Equal(1.0, M.PrimalObjValue(), 5);
                // Only x's coefficients change again, to x0 + 4 x1 >= 2, so x1 = 0.5 costs 0.5 and
                // the objective is 0.5 - 1.
                c.Update(new ExprInner(x, new double[] { 1, 4 }), x);
                M.Solve();
                Assert.Equal(-0.5, M.PrimalObjValue(), 5);
                // With the row gone, x drops to 0 and only -y remains, at -1.
                c.Remove();
                M.Solve();
                Assert.Equal(-1.0, M.PrimalObjValue(), 5);
                // y is made integer just before its removal; afterwards the objective is 0 and a
                // dual solution exists, which F8 shows an integer model does not have.
                y.MakeInteger();
                y.Remove();
                M.Solve();
                Assert.Equal(0.0, M.PrimalObjValue(), 5);
                Assert.Equal(SolutionStatus.Optimal, M.GetDualSolutionStatus());
                // The removed integer column is left continuous for w.
                Variable w = M.Variable("w", 1, Domain.InRange(0.0, 2.5));
                // The update on w sets w's terms in the objective to -w, and its minimum at the
                // upper bound 2.5 is a value only a continuous w can reach.
                M.UpdateObjective(new ExprInner(w, new double[] { -1 }), w);
                M.Solve();
                Assert.Equal(-2.5, M.PrimalObjValue(), 5);
            }
            // (1 + q) x0 + x1 with q = 10 at x = (2, 0) is 22, through an update on x.
            using (Model M = new Model())
            {
                Parameter q = M.Parameter("q");
                q.SetValue(10.0);
                Variable x = M.Variable("x", 2, Domain.EqualsTo(new double[] { 2, 0 }));
                Constraint c = M.Constraint(new ExprInner(x, new double[] { 1, 1 }), Domain.LessThan(100.0));
                // The new row puts a plain term and a parameter term on the same x0, so x0's
                // coefficient adds up to 1 + q.
                c.Update(new ExprWSum(new Expression[] { new ExprInner(x, new double[] { 1, 1 }),
                    new ExprMulParamScalar(q, new ExprInner(x, new long[] { 0 }, new double[] { 1 })) }, new[] { 1.0, 1.0 }), x);
                M.Solve();
                Assert.Equal(new double[] { 22 }, c.Level(), new Tolerance());
            }
        }

        [Fact]
        public void F11_InitialSolution()
        {
            Variable x;
            using (Model M = Knapsack(true, out x))
            {
                // With no branching allowed only the start can give an integer solution.
                M.SetSolverParam("mio_max_num_branches", 0);
                // Without branching and without a start the optimizer finds no integer point, so
                // both the problem status and the primal status are Unknown.
                M.Solve();
                Assert.Equal(ProblemStatus.Unknown, M.GetProblemStatus());
                Assert.Equal(SolutionStatus.Unknown, M.GetPrimalSolutionStatus());
                // (1, 0, 1) is the integer optimum, so as a start it gives a feasible solution
                // even with no branches, though it is not yet proved optimal.
                x.SetLevel(new double[] { 1, 0, 1 });
                M.Solve();
                Assert.Equal(SolutionStatus.Feasible, M.GetPrimalSolutionStatus());
                // A feasible but not optimal solution must be accepted before its objective is
                // read, just as F5 reads a certificate's duals only after accepting Certificate.
                M.AcceptedSolutionStatus(AccSolutionStatus.Feasible);
                Assert.Equal(14.0, M.PrimalObjValue(), 6);
                // Allowing branches again lets the solver prove the start optimal, still at 14.
                M.SetSolverParam("mio_max_num_branches", 1000);
                M.Solve();
                Assert.Equal(SolutionStatus.Optimal, M.GetPrimalSolutionStatus());
                Assert.Equal(14.0, M.PrimalObjValue(), 6);
            }
        }

        [Fact]
        public void F12_Clone()
        {
            Variable x;
            using (Model M = Knapsack(false, out x))
            using (Model C = M.Clone())
            {
                // Capping each x at 0.5 gives 5 + 3.5 + 2 = 10.5 in M, with weight 6 and count
                // 1.5, both inside their limits.
                M.Constraint(x, Domain.LessThan(0.5));
                M.Solve();
                C.Solve();
                Assert.Equal(15.25, C.PrimalObjValue(), 5);
                // C's variable is looked up by name because x belongs to M.
                Assert.Equal(new double[] { 1, 0.75, 0 }, C.GetVariable("x").Level(), new Tolerance());
                Assert.Equal(10.5, M.PrimalObjValue(), 5);
            }
        }

        class Breaker : evnerel.Progress
        {
            /// <summary>
            /// Must be set before the solve; it is the model whose solver progress calls stop.
            /// </summary>
            public Model M;
            public int Calls;
            /// <summary>
            /// Calls counts every progress call, and the break is requested on the second one.
            /// </summary>
            public override int progress(evnerel.callbackcode caller) { if (++Calls == 2) M.BreakSolver(); return 0; }
        }

        class Iterations : evnerel.DataCallback
        {
            public int Last;
            public override int callback(evnerel.callbackcode caller, double[] douinf, int[] intinf, long[] lintinf)
            {
                // Each call overwrites Last, so after a solve it holds the interior-point
                // iteration count from the last data callback.
                Last = intinf[(int)evnerel.iinfitem.intpnt_iter];
                return 0;
            }
        }

        [Fact]
        public void F13_SolverParametersAndInformation()
        {
            Variable x;
            using (Model M = Knapsack(false, out x))
            {
                // One interior-point iteration is too few to converge, so the solution status is
                // Unknown and the iteration info reads exactly 1.
                M.SetSolverParam("intpnt_max_iterations", 1);
                M.Solve();
                Assert.Equal(SolutionStatus.Unknown, M.GetPrimalSolutionStatus());
                Assert.Equal(1, M.GetSolverIntInfo("intpntIter"));
                // Raising the limit and tightening the relative gap lets the optimizer reach
                // optimality in more than one iteration.
                M.SetSolverParam("intpnt_max_iterations", 400);
                M.SetSolverParam("intpnt_co_tol_rel_gap", 1e-10);
                M.SetSolverParam("remote_optserver_host", "localhost");
                M.Solve();
                Assert.True(M.GetSolverIntInfo("intpntIter") > 1);
                // The model's objective value equals solItrPrimalObj exactly, while
                // intpntPrimalObj may differ from it within 1e-12.
                Assert.Equal(M.PrimalObjValue(), M.GetSolverDoubleInfo("solItrPrimalObj"));
                Assert.Equal(M.GetSolverDoubleInfo("solItrPrimalObj"), M.GetSolverDoubleInfo("intpntPrimalObj"), 1e-12);
                // Unknown parameter names and wrongly typed values raise evnerel.Error, while an
                // unknown info name raises NameError.
                Assert.Throws<evnerel.Error>(() => M.SetSolverParam("no_such_param", 1));
                Assert.Throws<evnerel.Error>(() => M.SetSolverParam("intpnt_max_iterations", "many"));
                Assert.Throws<NameError>(() => M.GetSolverIntInfo("noSuchItem"));
            }
            using (Model M = Knapsack(true, out x))
            {
                M.Solve();
                // The mixed-integer optimizer's interior-point count is read as a long and must
                // exceed the plain interior count; mioObjInt gives the integer optimum 14.
                Assert.True(M.GetSolverLIntInfo("mioIntpntIter") > M.GetSolverIntInfo("intpntIter"));
                Assert.Equal(14.0, M.GetSolverDoubleInfo("mioObjInt"), 6);
            }
        }

        [Fact]
        public void F14_CallbacksLogAndBreak()
        {
            Variable x;
            using (Model M = Knapsack(false, out x))
            {
                StringWriter log = new StringWriter();
                Iterations data = new Iterations();
                // Both handlers are attached before the first solve: the log receives the
                // optimizer's text and the data callback receives the iteration counts.
                M.SetLogHandler(log);
                M.SetDataCallbackHandler(data);
                M.Solve();
                Assert.Contains("Interior-point optimizer", log.ToString());
                // The last data callback sees the final iteration count.
                Assert.Equal(M.GetSolverIntInfo("intpntIter"), data.Last);
                // Detaching the log fixes its length, and the second solve must not add to it.
                M.SetLogHandler(null);
                int loglength = log.ToString().Length;
                // Breaker needs M to call BreakSolver; it stops the solve at its second progress
                // call, which leaves no solution, and no progress call follows the break.
                Breaker b = new Breaker { M = M };
                M.SetCallbackHandler(b);
                M.Solve();
                Assert.Equal(2, b.Calls);
                Assert.Equal(SolutionStatus.Unknown, M.GetPrimalSolutionStatus());
                Assert.Equal(loglength, log.ToString().Length);
            }
        }

        [Fact]
        public void F15_WriteTask()
        {
            string file = Path.Combine(Path.GetTempPath(), "f15.task");
            using (Model M = new Model())
            {
                Parameter p = M.Parameter("p");
                Variable x = M.Variable("x", 1, Domain.InRange(0.0, 2.0));
                M.Objective(ObjectiveSense.Maximize, new ExprMulParamScalar(p, x));
                p.SetValue(3.0);
                // The file written without flushing solves to 0, so p's value 3 has not reached
                // its objective; WriteTask writes the flushed value, giving 3 * 2 = 6.
                M.WriteTaskNoFlush(file);
                Assert.Equal(0.0, SolveFile(file), 6);
                M.WriteTask(file);
                Assert.Equal(6.0, SolveFile(file), 6);
            }
        }

        static double SolveFile(string file)
        {
            // A fresh task on the shared environment reads the file, optimizes it and returns the
            // interior-point primal objective.
            using (evnerel.Task t = new evnerel.Task(TaskTests.env))
            {
                t.readdata(file);
                t.optimize();
                return t.getprimalobj(evnerel.soltype.itr);
            }
        }

        [Fact]
        public void F16_RemoteSolve()
        {
            Variable x;
            using (Model M = Knapsack(false, out x))
            {
                // The optimizer server is set on the model and the solve is given a host and port,
                // and the continuous knapsack must still come back at 15.25.
                M.OptserverHost("http://localhost:30080");
                M.Solve("localhost", "30080");
                Assert.Equal(15.25, M.PrimalObjValue(), 5);
            }
        }

        /// <summary>
        /// Compares doubles with an absolute tolerance of 1e-5 for the array asserts.
        /// </summary>
        class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-5; }
            /// <summary>
            /// Values within tolerance must hash alike, and the tolerance is not transitive, so
            /// every value hashes to 0.
            /// </summary>
            public int GetHashCode(double a) { return 0; }
        }
    }
}
