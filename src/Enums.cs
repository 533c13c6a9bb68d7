/*
 * Declares the int-backed codes that cross the native boundary. Env's imports return rescode and
 * take transpose and uplo by value. BaseModel hands boundkey, conetype, objsense, variabletype,
 * streamtype and soltype to its task, then maps the solsta and prosta values it reads back onto
 * the fusion statuses. Only a member's numeric value reaches those calls, so every listed member
 * carries an explicit number. Several enums declare no members, and the three information-item
 * enums list names alphabetically, numbered from zero without gaps.
 */
namespace evnerel
{
    /// <summary>
    /// Result and termination codes of the native library.
    /// </summary>
    public enum rescode : int
    {
        /// <summary>
        /// Env.handle_res returns quietly only for this value; every other code, the trm_ ones
        /// included, makes it fetch the environment's last message and throw Error carrying that
        /// code.
        /// </summary>
        ok = 0,
        /// <summary>
        /// Termination codes take 10 to 12 while the error codes below take 1 to 9, so declared
        /// order differs from numeric order; handle_res treats both groups alike.
        /// </summary>
        trm_max_iterations = 10,
        trm_stall = 11,
        trm_user_callback = 12,
        err_index = 1,
        err_param_name = 2,
        err_param_value = 3,
        err_file_open = 4,
        err_file_read = 5,
        err_data = 6,
        err_no_solution = 7,
        err_inv_problem = 8,
        err_null_pointer = 9,
    }
    /// <summary>
    /// Solution kinds: basic, interior and integer.
    /// </summary>
    public enum soltype : int
    {
        /// <summary>
        /// BaseModel.Soltype maps SolutionType.Basic to bas, SolutionType.Integer to itg and every
        /// other SolutionType to itr, and Task_solve reads itr, then bas, then itg after each
        /// optimize.
        /// </summary>
        bas = 0,
        itr = 1,
        /// <summary>
        /// For itg, Fetch sets the dual status to Undefined whatever solsta the task reports,
        /// because its mapping tests the solution type before the status.
        /// </summary>
        itg = 2,
    }
    /// <summary>
    /// Solution statuses.
    /// </summary>
    public enum solsta : int
    {
        /// <summary>
        /// Fetch reads one solsta into two fusion statuses, so one member can feed both sides or
        /// just one: prim_and_dual_feas gives Feasible on both, integer_optimal gives Optimal only
        /// on the primal side, and prim_infeas_cer gives primal Unknown with dual Certificate;
        /// unknown falls to Unknown on both.
        /// </summary>
        unknown = 0,
        optimal = 1,
        prim_feas = 2,
        dual_feas = 3,
        prim_and_dual_feas = 4,
        prim_infeas_cer = 5,
        dual_infeas_cer = 6,
        integer_optimal = 7,
    }
    /// <summary>
    /// Problem statuses.
    /// </summary>
    public enum prosta : int
    {
        /// <summary>
        /// Fetch maps each member from 1 to 8 to the like-named ProblemStatus, one test at a time;
        /// unknown and any value it does not test fall through to ProblemStatus.Unknown.
        /// </summary>
        unknown = 0,
        prim_and_dual_feas = 1,
        prim_feas = 2,
        dual_feas = 3,
        prim_infeas = 4,
        dual_infeas = 5,
        prim_and_dual_infeas = 6,
        ill_posed = 7,
        prim_infeas_or_unbounded = 8,
    }
    /// <summary>
    /// Status keys of constraints and variables.
    /// </summary>
    public enum stakey : int
    {
        unk = 0,
        bas = 1,
        supbas = 2,
        low = 3,
        upp = 4,
        fix = 5,
        inf = 6,
    }
    /// <summary>
    /// Bound keys.
    /// </summary>
    public enum boundkey : int
    {
        /// <summary>
        /// BaseModel.RangeKeys picks among these per entry: both ends finite gives fx when they are
        /// equal and ra otherwise, only a finite lower end gives lo, only a finite upper end gives
        /// up, and neither gives fr.
        /// </summary>
        lo = 0,
        up = 1,
        fx = 2,
        fr = 3,
        ra = 4,
    }
    /// <summary>
    /// Cone types.
    /// </summary>
    public enum conetype : int
    {
        /// <summary>
        /// Task_put_cones passes an alpha only for ppow and dpow and sends 0.0 for the rest; a quad
        /// cone with an empty member list is what BaseModel appends as a placeholder and writes
        /// over a cleared cone.
        /// </summary>
        quad = 0,
        rquad = 1,
        pexp = 2,
        dexp = 3,
        ppow = 4,
        dpow = 5,
    }
    /// <summary>
    /// Streams a task writes to.
    /// </summary>
    public enum streamtype : int
    {
        /// <summary>
        /// Task_setLogHandler links this stream to a WriterStream around the given TextWriter, or
        /// to null when none is given.
        /// </summary>
        log = 0,
    }
    /// <summary>
    /// Variable types.
    /// </summary>
    public enum variabletype : int
    {
        /// <summary>
        /// Task_var_puttype repeats one of these for every listed index, so a single call gives all
        /// its indexes the same type.
        /// </summary>
        type_cont = 0,
        type_int = 1,
    }
    /// <summary>
    /// Objective senses.
    /// </summary>
    public enum objsense : int
    {
        /// <summary>
        /// Task_putobjective sends maximize when its flag is true and minimize otherwise.
        /// </summary>
        minimize = 0,
        maximize = 1,
    }
    /// <summary>
    /// Transposition of a matrix argument.
    /// </summary>
    public enum transpose : int
    {
        /// <summary>
        /// Env.gemv, gemm and syrk pass this through unchanged as an int to the native routine.
        /// </summary>
        no = 0,
        yes = 1,
    }
    /// <summary>
    /// Which triangle of a symmetric matrix is used.
    /// </summary>
    public enum uplo : int
    {
        /// <summary>
        /// Env.syrk, syeig, syevd and potrf pass this through unchanged as an int to the native
        /// routine.
        /// </summary>
        lo = 0,
        up = 1,
    }
    /// <summary>
    /// Storage kinds of symmetric matrices.
    /// </summary>
    public enum symmattype : int
    {
        sparse = 0,
    }
    /// <summary>
    /// Integer parameters read by the optimizer.
    /// </summary>
    public enum iparam : int
    {
        intpnt_max_iterations = 0,
        log = 1,
        mio_max_num_branches = 2,
    }
    /// <summary>
    /// Double parameters read by the optimizer.
    /// </summary>
    public enum dparam : int
    {
        intpnt_co_tol_pfeas = 0,
        intpnt_co_tol_dfeas = 1,
        intpnt_co_tol_rel_gap = 2,
        intpnt_co_tol_infeas = 3,
        mio_tol_abs_relax_int = 4,
    }
    /// <summary>
    /// String parameters read by the optimizer.
    /// </summary>
    public enum sparam : int
    {
        remote_optserver_host = 0,
    }
    /// <summary>
    /// Where in the optimizer a callback is called from.
    /// </summary>
    public enum callbackcode : int
    {
        /// <summary>
        /// Progress.progress and DataCallback.callback receive this; BaseModel's ModelProgress
        /// forwards it unchanged to the user's Progress and never tests it itself.
        /// </summary>
        intpnt = 0,
        new_int_mio = 1,
    }
    /// <summary>
    /// Sensitivity marks.
    /// </summary>
    public enum mark : int
    {
    }
    /// <summary>
    /// Solution items.
    /// </summary>
    public enum solitem : int
    {
    }
    /// <summary>
    /// Classes of result codes.
    /// </summary>
    public enum rescodetype : int
    {
    }
    /// <summary>
    /// Problem types.
    /// </summary>
    public enum problemtype : int
    {
    }
    /// <summary>
    /// Parameter types.
    /// </summary>
    public enum parametertype : int
    {
    }
    /// <summary>
    /// Name kinds.
    /// </summary>
    public enum nametype : int
    {
    }
    /// <summary>
    /// Information item types.
    /// </summary>
    public enum inftype : int
    {
    }
    /// <summary>
    /// Double information items, numbered in SolverInfo table order.
    /// </summary>
    public enum dinfitem : int
    {
        /// <summary>
        /// Task_get_dinf turns a name into one of these through SolverInfo.getdouinf and reads the
        /// item as a double; values run 0 to 89 without gaps in alphabetical order, so inserting a
        /// member by name means renumbering every member after it.
        /// </summary>
        bi_clean_dual_time = 0,
        bi_clean_primal_time = 1,
        bi_clean_time = 2,
        bi_dual_time = 3,
        bi_primal_time = 4,
        bi_time = 5,
        intpnt_dual_feas = 6,
        intpnt_dual_obj = 7,
        intpnt_factor_num_flops = 8,
        intpnt_opt_status = 9,
        intpnt_order_time = 10,
        intpnt_primal_feas = 11,
        intpnt_primal_obj = 12,
        intpnt_time = 13,
        mio_clique_separation_time = 14,
        mio_cmir_separation_time = 15,
        mio_construct_solution_obj = 16,
        mio_dual_bound_after_presolve = 17,
        mio_gmi_separation_time = 18,
        mio_implied_bound_time = 19,
        mio_knapsack_cover_separation_time = 20,
        mio_obj_abs_gap = 21,
        mio_obj_bound = 22,
        mio_obj_int = 23,
        mio_obj_rel_gap = 24,
        mio_probing_time = 25,
        mio_root_cutgen_time = 26,
        mio_root_optimizer_time = 27,
        mio_root_presolve_time = 28,
        mio_time = 29,
        mio_user_obj_cut = 30,
        optimizer_time = 31,
        presolve_eli_time = 32,
        presolve_lindep_time = 33,
        presolve_time = 34,
        primal_repair_penalty_obj = 35,
        qcqo_reformulate_max_perturbation = 36,
        qcqo_reformulate_time = 37,
        qcqo_reformulate_worst_cholesky_column_scaling = 38,
        qcqo_reformulate_worst_cholesky_diag_scaling = 39,
        rd_time = 40,
        sim_dual_time = 41,
        sim_feas = 42,
        sim_obj = 43,
        sim_primal_time = 44,
        sim_time = 45,
        sol_bas_dual_obj = 46,
        sol_bas_dviolcon = 47,
        sol_bas_dviolvar = 48,
        sol_bas_nrm_barx = 49,
        sol_bas_nrm_slc = 50,
        sol_bas_nrm_slx = 51,
        sol_bas_nrm_suc = 52,
        sol_bas_nrm_sux = 53,
        sol_bas_nrm_xc = 54,
        sol_bas_nrm_xx = 55,
        sol_bas_nrm_y = 56,
        sol_bas_primal_obj = 57,
        sol_bas_pviolcon = 58,
        sol_bas_pviolvar = 59,
        sol_itg_nrm_barx = 60,
        sol_itg_nrm_xc = 61,
        sol_itg_nrm_xx = 62,
        sol_itg_primal_obj = 63,
        sol_itg_pviolbarvar = 64,
        sol_itg_pviolcon = 65,
        sol_itg_pviolcones = 66,
        sol_itg_pviolitg = 67,
        sol_itg_pviolvar = 68,
        sol_itr_dual_obj = 69,
        sol_itr_dviolbarvar = 70,
        sol_itr_dviolcon = 71,
        sol_itr_dviolcones = 72,
        sol_itr_dviolvar = 73,
        sol_itr_nrm_bars = 74,
        sol_itr_nrm_barx = 75,
        sol_itr_nrm_slc = 76,
        sol_itr_nrm_slx = 77,
        sol_itr_nrm_snx = 78,
        sol_itr_nrm_suc = 79,
        sol_itr_nrm_sux = 80,
        sol_itr_nrm_xc = 81,
        sol_itr_nrm_xx = 82,
        sol_itr_nrm_y = 83,
        sol_itr_primal_obj = 84,
        sol_itr_pviolbarvar = 85,
        sol_itr_pviolcon = 86,
        sol_itr_pviolcones = 87,
        sol_itr_pviolvar = 88,
        to_conic_time = 89,
    }
    /// <summary>
    /// Integer information items, numbered in SolverInfo table order.
    /// </summary>
    public enum iinfitem : int
    {
        /// <summary>
        /// Task_get_iinf resolves names to these and reads an int; values run 0 to 100 without gaps
        /// in alphabetical order, so an insertion likewise renumbers every later member.
        /// </summary>
        ana_pro_num_con = 0,
        ana_pro_num_con_eq = 1,
        ana_pro_num_con_fr = 2,
        ana_pro_num_con_lo = 3,
        ana_pro_num_con_ra = 4,
        ana_pro_num_con_up = 5,
        ana_pro_num_var = 6,
        ana_pro_num_var_bin = 7,
        ana_pro_num_var_cont = 8,
        ana_pro_num_var_eq = 9,
        ana_pro_num_var_fr = 10,
        ana_pro_num_var_int = 11,
        ana_pro_num_var_lo = 12,
        ana_pro_num_var_ra = 13,
        ana_pro_num_var_up = 14,
        intpnt_factor_dim_dense = 15,
        intpnt_iter = 16,
        intpnt_num_threads = 17,
        intpnt_solve_dual = 18,
        mio_absgap_satisfied = 19,
        mio_clique_table_size = 20,
        mio_construct_solution = 21,
        mio_node_depth = 22,
        mio_num_active_nodes = 23,
        mio_num_branch = 24,
        mio_num_clique_cuts = 25,
        mio_num_cmir_cuts = 26,
        mio_num_gomory_cuts = 27,
        mio_num_implied_bound_cuts = 28,
        mio_num_int_solutions = 29,
        mio_num_knapsack_cover_cuts = 30,
        mio_num_relax = 31,
        mio_num_repeated_presolve = 32,
        mio_numbin = 33,
        mio_numbinconevar = 34,
        mio_numcon = 35,
        mio_numcone = 36,
        mio_numconevar = 37,
        mio_numcont = 38,
        mio_numcontconevar = 39,
        mio_numdexpcones = 40,
        mio_numdpowcones = 41,
        mio_numint = 42,
        mio_numintconevar = 43,
        mio_numpexpcones = 44,
        mio_numppowcones = 45,
        mio_numqcones = 46,
        mio_numrqcones = 47,
        mio_numvar = 48,
        mio_obj_bound_defined = 49,
        mio_presolved_numbin = 50,
        mio_presolved_numbinconevar = 51,
        mio_presolved_numcon = 52,
        mio_presolved_numcone = 53,
        mio_presolved_numconevar = 54,
        mio_presolved_numcont = 55,
        mio_presolved_numcontconevar = 56,
        mio_presolved_numdexpcones = 57,
        mio_presolved_numdpowcones = 58,
        mio_presolved_numint = 59,
        mio_presolved_numintconevar = 60,
        mio_presolved_numpexpcones = 61,
        mio_presolved_numppowcones = 62,
        mio_presolved_numqcones = 63,
        mio_presolved_numrqcones = 64,
        mio_presolved_numvar = 65,
        mio_relgap_satisfied = 66,
        mio_total_num_cuts = 67,
        mio_user_obj_cut = 68,
        opt_numcon = 69,
        opt_numvar = 70,
        optimize_response = 71,
        purify_dual_success = 72,
        purify_primal_success = 73,
        rd_numbarvar = 74,
        rd_numcon = 75,
        rd_numcone = 76,
        rd_numintvar = 77,
        rd_numq = 78,
        rd_numvar = 79,
        rd_protype = 80,
        sim_dual_deg_iter = 81,
        sim_dual_hotstart = 82,
        sim_dual_hotstart_lu = 83,
        sim_dual_inf_iter = 84,
        sim_dual_iter = 85,
        sim_numcon = 86,
        sim_numvar = 87,
        sim_primal_deg_iter = 88,
        sim_primal_hotstart = 89,
        sim_primal_hotstart_lu = 90,
        sim_primal_inf_iter = 91,
        sim_primal_iter = 92,
        sim_solve_dual = 93,
        sol_bas_prosta = 94,
        sol_bas_solsta = 95,
        sol_itg_prosta = 96,
        sol_itg_solsta = 97,
        sol_itr_prosta = 98,
        sol_itr_solsta = 99,
        sto_num_a_realloc = 100,
    }
    /// <summary>
    /// Long integer information items, numbered in SolverInfo table order.
    /// </summary>
    public enum liinfitem : int
    {
        /// <summary>
        /// Task_get_liinf resolves names to these and reads a long; values run 0 to 12 without gaps
        /// in alphabetical order.
        /// </summary>
        bi_clean_dual_deg_iter = 0,
        bi_clean_dual_iter = 1,
        bi_clean_primal_deg_iter = 2,
        bi_clean_primal_iter = 3,
        bi_dual_iter = 4,
        bi_primal_iter = 5,
        intpnt_factor_num_nz = 6,
        mio_anz = 7,
        mio_intpnt_iter = 8,
        mio_presolved_anz = 9,
        mio_simplex_iter = 10,
        rd_numanz = 11,
        rd_numqnz = 12,
    }
}
