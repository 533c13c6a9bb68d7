/*
 * Maps the name of a solver information item to its enum value, for three kinds of item: double,
 * integer and long integer. Each kind has a name array and a symbol array, and the two are aligned
 * position by position. A lookup binary-searches the name array with ordinal comparison, then
 * reads the symbol array at the index it found. This works only while each name array stays in
 * ascending ordinal order and each symbol array matches its name array entry for entry. If a table
 * is out of order, BinarySearch can miss a name that exists. If the arrays drift apart, the lookup
 * returns the wrong item without any error.
 */
using System;
using System.IO.Compression;
using System.Numerics;
using System.Diagnostics.CodeAnalysis;
using evnerel;



/// <summary>
/// Holds only static tables and static lookups. It keeps no per-instance state, so lookups need no
/// setup.
/// </summary>
class SolverInfo
{
    /// <summary>
    /// Names of the double items. The array must stay in ascending ordinal order because getdouinf
    /// binary-searches it. The name at index i belongs to dinfsyms[i].
    /// </summary>
    static string[] dinfnames = new string[]
        {
          "biCleanDualTime","biCleanPrimalTime","biCleanTime","biDualTime","biPrimalTime","biTime",
          "intpntDualFeas","intpntDualObj","intpntFactorNumFlops","intpntOptStatus","intpntOrderTime",
          "intpntPrimalFeas","intpntPrimalObj","intpntTime","mioCliqueSeparationTime","mioCmirSeparationTime",
          "mioConstructSolutionObj","mioDualBoundAfterPresolve","mioGmiSeparationTime",
          "mioImpliedBoundTime","mioKnapsackCoverSeparationTime","mioObjAbsGap","mioObjBound",
          "mioObjInt","mioObjRelGap","mioProbingTime","mioRootCutgenTime","mioRootOptimizerTime",
          "mioRootPresolveTime","mioTime","mioUserObjCut","optimizerTime","presolveEliTime",
          "presolveLindepTime","presolveTime","primalRepairPenaltyObj","qcqoReformulateMaxPerturbation",
          "qcqoReformulateTime","qcqoReformulateWorstCholeskyColumnScaling",
          "qcqoReformulateWorstCholeskyDiagScaling","rdTime","simDualTime","simFeas",
          "simObj","simPrimalTime","simTime","solBasDualObj","solBasDviolcon","solBasDviolvar",
          "solBasNrmBarx","solBasNrmSlc","solBasNrmSlx","solBasNrmSuc","solBasNrmSux",
          "solBasNrmXc","solBasNrmXx","solBasNrmY","solBasPrimalObj","solBasPviolcon",
          "solBasPviolvar","solItgNrmBarx","solItgNrmXc","solItgNrmXx","solItgPrimalObj",
          "solItgPviolbarvar","solItgPviolcon","solItgPviolcones","solItgPviolitg","solItgPviolvar",
          "solItrDualObj","solItrDviolbarvar","solItrDviolcon","solItrDviolcones",
          "solItrDviolvar","solItrNrmBars","solItrNrmBarx","solItrNrmSlc","solItrNrmSlx",
          "solItrNrmSnx","solItrNrmSuc","solItrNrmSux","solItrNrmXc","solItrNrmXx","solItrNrmY",
          "solItrPrimalObj","solItrPviolbarvar","solItrPviolcon","solItrPviolcones","solItrPviolvar","toConicTime"
        };

    /// <summary>
    /// Names of the integer items, in ordinal order. Ordinal order puts uppercase letters before
    /// lowercase ones, which is why "mioNumRepeatedPresolve" comes before "mioNumbin" here. A
    /// case-insensitive or culture-aware sort would place them differently and break the search.
    /// </summary>
    static string[] iinfnames = new string[]
        {
          "anaProNumCon","anaProNumConEq","anaProNumConFr","anaProNumConLo","anaProNumConRa",
          "anaProNumConUp","anaProNumVar","anaProNumVarBin","anaProNumVarCont",
          "anaProNumVarEq","anaProNumVarFr","anaProNumVarInt","anaProNumVarLo",
          "anaProNumVarRa","anaProNumVarUp","intpntFactorDimDense","intpntIter","intpntNumThreads",
          "intpntSolveDual","mioAbsgapSatisfied","mioCliqueTableSize","mioConstructSolution",
          "mioNodeDepth","mioNumActiveNodes","mioNumBranch","mioNumCliqueCuts","mioNumCmirCuts",
          "mioNumGomoryCuts","mioNumImpliedBoundCuts","mioNumIntSolutions","mioNumKnapsackCoverCuts",
          "mioNumRelax","mioNumRepeatedPresolve","mioNumbin","mioNumbinconevar","mioNumcon",
          "mioNumcone","mioNumconevar","mioNumcont","mioNumcontconevar","mioNumdexpcones",
          "mioNumdpowcones","mioNumint","mioNumintconevar","mioNumpexpcones","mioNumppowcones",
          "mioNumqcones","mioNumrqcones","mioNumvar","mioObjBoundDefined","mioPresolvedNumbin",
          "mioPresolvedNumbinconevar","mioPresolvedNumcon","mioPresolvedNumcone","mioPresolvedNumconevar",
          "mioPresolvedNumcont","mioPresolvedNumcontconevar","mioPresolvedNumdexpcones",
          "mioPresolvedNumdpowcones","mioPresolvedNumint","mioPresolvedNumintconevar","mioPresolvedNumpexpcones",
          "mioPresolvedNumppowcones","mioPresolvedNumqcones","mioPresolvedNumrqcones","mioPresolvedNumvar",
          "mioRelgapSatisfied","mioTotalNumCuts","mioUserObjCut","optNumcon","optNumvar","optimizeResponse",
          "purifyDualSuccess","purifyPrimalSuccess","rdNumbarvar","rdNumcon","rdNumcone",
          "rdNumintvar","rdNumq","rdNumvar","rdProtype","simDualDegIter","simDualHotstart","simDualHotstartLu",
          "simDualInfIter","simDualIter","simNumcon","simNumvar","simPrimalDegIter","simPrimalHotstart",
          "simPrimalHotstartLu","simPrimalInfIter","simPrimalIter","simSolveDual","solBasProsta",
          "solBasSolsta","solItgProsta","solItgSolsta","solItrProsta","solItrSolsta","stoNumARealloc"
        };

    /// <summary>
    /// Names of the long integer items. The same ordering and alignment rules apply, with liinfsyms
    /// as the parallel array.
    /// </summary>
    static string[] liinfnames = new string[]
        {
          "biCleanDualDegIter","biCleanDualIter","biCleanPrimalDegIter","biCleanPrimalIter","biDualIter",
          "biPrimalIter","intpntFactorNumNz","mioAnz","mioIntpntIter","mioPresolvedAnz","mioSimplexIter","rdNumanz",
          "rdNumqnz"
        };

    /// <summary>
    /// Enum values parallel to dinfnames. When a name is added, its enum value must be inserted at
    /// the same index, or every item after that point maps to its neighbour.
    /// </summary>
    static dinfitem[] dinfsyms = new dinfitem[]
        {
          dinfitem.bi_clean_dual_time,dinfitem.bi_clean_primal_time,dinfitem.bi_clean_time,
          dinfitem.bi_dual_time,dinfitem.bi_primal_time,dinfitem.bi_time,dinfitem.intpnt_dual_feas,
          dinfitem.intpnt_dual_obj,dinfitem.intpnt_factor_num_flops,
          dinfitem.intpnt_opt_status,dinfitem.intpnt_order_time,dinfitem.intpnt_primal_feas,
          dinfitem.intpnt_primal_obj,dinfitem.intpnt_time,dinfitem.mio_clique_separation_time,
          dinfitem.mio_cmir_separation_time,dinfitem.mio_construct_solution_obj,
          dinfitem.mio_dual_bound_after_presolve,dinfitem.mio_gmi_separation_time,
          dinfitem.mio_implied_bound_time,dinfitem.mio_knapsack_cover_separation_time,
          dinfitem.mio_obj_abs_gap,dinfitem.mio_obj_bound,dinfitem.mio_obj_int,
          dinfitem.mio_obj_rel_gap,dinfitem.mio_probing_time,dinfitem.mio_root_cutgen_time,
          dinfitem.mio_root_optimizer_time,dinfitem.mio_root_presolve_time,dinfitem.mio_time,
          dinfitem.mio_user_obj_cut,dinfitem.optimizer_time,dinfitem.presolve_eli_time,
          dinfitem.presolve_lindep_time,dinfitem.presolve_time,dinfitem.primal_repair_penalty_obj,
          dinfitem.qcqo_reformulate_max_perturbation,dinfitem.qcqo_reformulate_time,
          dinfitem.qcqo_reformulate_worst_cholesky_column_scaling,
          dinfitem.qcqo_reformulate_worst_cholesky_diag_scaling,dinfitem.rd_time,
          dinfitem.sim_dual_time,dinfitem.sim_feas,dinfitem.sim_obj,dinfitem.sim_primal_time,
          dinfitem.sim_time,dinfitem.sol_bas_dual_obj,dinfitem.sol_bas_dviolcon,
          dinfitem.sol_bas_dviolvar,dinfitem.sol_bas_nrm_barx,dinfitem.sol_bas_nrm_slc,dinfitem.sol_bas_nrm_slx,
          dinfitem.sol_bas_nrm_suc,dinfitem.sol_bas_nrm_sux,dinfitem.sol_bas_nrm_xc,dinfitem.sol_bas_nrm_xx,
          dinfitem.sol_bas_nrm_y,dinfitem.sol_bas_primal_obj,dinfitem.sol_bas_pviolcon,
          dinfitem.sol_bas_pviolvar,dinfitem.sol_itg_nrm_barx,dinfitem.sol_itg_nrm_xc,
          dinfitem.sol_itg_nrm_xx,dinfitem.sol_itg_primal_obj,dinfitem.sol_itg_pviolbarvar,
          dinfitem.sol_itg_pviolcon,dinfitem.sol_itg_pviolcones,dinfitem.sol_itg_pviolitg,
          dinfitem.sol_itg_pviolvar,dinfitem.sol_itr_dual_obj,dinfitem.sol_itr_dviolbarvar,
          dinfitem.sol_itr_dviolcon,dinfitem.sol_itr_dviolcones,dinfitem.sol_itr_dviolvar,
          dinfitem.sol_itr_nrm_bars,dinfitem.sol_itr_nrm_barx,dinfitem.sol_itr_nrm_slc,
          dinfitem.sol_itr_nrm_slx,dinfitem.sol_itr_nrm_snx,dinfitem.sol_itr_nrm_suc,
          dinfitem.sol_itr_nrm_sux,dinfitem.sol_itr_nrm_xc,dinfitem.sol_itr_nrm_xx,
          dinfitem.sol_itr_nrm_y,dinfitem.sol_itr_primal_obj,dinfitem.sol_itr_pviolbarvar,
          dinfitem.sol_itr_pviolcon,dinfitem.sol_itr_pviolcones,dinfitem.sol_itr_pviolvar,
          dinfitem.to_conic_time
        };

    /// <summary>
    /// Enum values parallel to iinfnames. For example, the position of "mioNumbin" in iinfnames
    /// must hold iinfitem.mio_numbin here.
    /// </summary>
    static iinfitem[] iinfsyms = new iinfitem[]
        {
          iinfitem.ana_pro_num_con,iinfitem.ana_pro_num_con_eq,iinfitem.ana_pro_num_con_fr,
          iinfitem.ana_pro_num_con_lo,iinfitem.ana_pro_num_con_ra,iinfitem.ana_pro_num_con_up,
          iinfitem.ana_pro_num_var,iinfitem.ana_pro_num_var_bin,iinfitem.ana_pro_num_var_cont,
          iinfitem.ana_pro_num_var_eq,iinfitem.ana_pro_num_var_fr,iinfitem.ana_pro_num_var_int,
          iinfitem.ana_pro_num_var_lo,iinfitem.ana_pro_num_var_ra,iinfitem.ana_pro_num_var_up,
          iinfitem.intpnt_factor_dim_dense,iinfitem.intpnt_iter,iinfitem.intpnt_num_threads,
          iinfitem.intpnt_solve_dual,iinfitem.mio_absgap_satisfied,iinfitem.mio_clique_table_size,
          iinfitem.mio_construct_solution,iinfitem.mio_node_depth,iinfitem.mio_num_active_nodes,
          iinfitem.mio_num_branch,iinfitem.mio_num_clique_cuts,iinfitem.mio_num_cmir_cuts,
          iinfitem.mio_num_gomory_cuts,iinfitem.mio_num_implied_bound_cuts,
          iinfitem.mio_num_int_solutions,iinfitem.mio_num_knapsack_cover_cuts,
          iinfitem.mio_num_relax,iinfitem.mio_num_repeated_presolve,iinfitem.mio_numbin,
          iinfitem.mio_numbinconevar,iinfitem.mio_numcon,iinfitem.mio_numcone,
          iinfitem.mio_numconevar,iinfitem.mio_numcont,iinfitem.mio_numcontconevar,
          iinfitem.mio_numdexpcones,iinfitem.mio_numdpowcones,iinfitem.mio_numint,
          iinfitem.mio_numintconevar,iinfitem.mio_numpexpcones,iinfitem.mio_numppowcones,
          iinfitem.mio_numqcones,iinfitem.mio_numrqcones,iinfitem.mio_numvar,iinfitem.mio_obj_bound_defined,
          iinfitem.mio_presolved_numbin,iinfitem.mio_presolved_numbinconevar,
          iinfitem.mio_presolved_numcon,iinfitem.mio_presolved_numcone,iinfitem.mio_presolved_numconevar,
          iinfitem.mio_presolved_numcont,iinfitem.mio_presolved_numcontconevar,
          iinfitem.mio_presolved_numdexpcones,iinfitem.mio_presolved_numdpowcones,
          iinfitem.mio_presolved_numint,iinfitem.mio_presolved_numintconevar,
          iinfitem.mio_presolved_numpexpcones,iinfitem.mio_presolved_numppowcones,
          iinfitem.mio_presolved_numqcones,iinfitem.mio_presolved_numrqcones,
          iinfitem.mio_presolved_numvar,iinfitem.mio_relgap_satisfied,iinfitem.mio_total_num_cuts,
          iinfitem.mio_user_obj_cut,iinfitem.opt_numcon,iinfitem.opt_numvar,iinfitem.optimize_response,
          iinfitem.purify_dual_success,iinfitem.purify_primal_success,iinfitem.rd_numbarvar,
          iinfitem.rd_numcon,iinfitem.rd_numcone,iinfitem.rd_numintvar,iinfitem.rd_numq,iinfitem.rd_numvar,
          iinfitem.rd_protype,iinfitem.sim_dual_deg_iter,iinfitem.sim_dual_hotstart,
          iinfitem.sim_dual_hotstart_lu,iinfitem.sim_dual_inf_iter,iinfitem.sim_dual_iter,
          iinfitem.sim_numcon,iinfitem.sim_numvar,iinfitem.sim_primal_deg_iter,
          iinfitem.sim_primal_hotstart,iinfitem.sim_primal_hotstart_lu,iinfitem.sim_primal_inf_iter,
          iinfitem.sim_primal_iter,iinfitem.sim_solve_dual,iinfitem.sol_bas_prosta,
          iinfitem.sol_bas_solsta,iinfitem.sol_itg_prosta,iinfitem.sol_itg_solsta,
          iinfitem.sol_itr_prosta,iinfitem.sol_itr_solsta,iinfitem.sto_num_a_realloc
        };

    /// <summary>
    /// Enum values parallel to liinfnames, matched by index like the other two pairs.
    /// </summary>
    static liinfitem[] liinfsyms = new liinfitem[]
        {
          liinfitem.bi_clean_dual_deg_iter,liinfitem.bi_clean_dual_iter,
          liinfitem.bi_clean_primal_deg_iter,liinfitem.bi_clean_primal_iter,
          liinfitem.bi_dual_iter,liinfitem.bi_primal_iter,liinfitem.intpnt_factor_num_nz,
          liinfitem.mio_anz,liinfitem.mio_intpnt_iter,liinfitem.mio_presolved_anz,
          liinfitem.mio_simplex_iter,liinfitem.rd_numanz,liinfitem.rd_numqnz
        };

    /// <summary>
    /// Search the information info item associated with a double information type by name.
    /// </summary>
    /// <param name="infname">Name of the information item.</param>
    /// <param name="itm">Corresponding enum</param>
    /// <returns>true if the item exists</returns>
    protected internal static bool getdouinf(string infname, out dinfitem itm)
    {
        // Array.BinarySearch returns the index of an exact match, or a negative number when the
        // name is absent. Because the comparison is ordinal, the match is case-sensitive:
        // "IntpntTime" finds nothing, while "intpntTime" finds its entry.
        int index = Array.BinarySearch(dinfnames, infname, StringComparer.Ordinal);
        // Only a non-negative index means the exact name was found, so only that index can be used
        // to read dinfsyms.
        if (index >= 0)
        {
            itm = dinfsyms[index];
            return true;
        }
        else
        {
            // The out value on this path is simply the first table entry, which looks like a valid
            // item. Callers must therefore decide by the returned bool and not by the value in
            // itm.
            itm = dinfsyms[0];  // just to keep the .net compiler happy; this return value should never be inspected
            return false;
        }
    }

    /// <summary>
    /// Search the information info item associated with an integer information type by name.
    /// </summary>
    /// <param name="infname">Name of the information item.</param>
    /// <param name="itm">Corresponding enum</param>
    /// <returns>true if the item exists</returns>
    protected internal static bool getintinf(string infname, out iinfitem itm)
    {
        // Uses the same search as getdouinf, on the integer tables. For example, "mioNumbin"
        // yields its index in iinfnames, and that same index into iinfsyms gives
        // iinfitem.mio_numbin.
        int index = Array.BinarySearch(iinfnames, infname, StringComparer.Ordinal);
        if (index >= 0)
        {
            // Relies on iinfsyms being aligned with iinfnames, so the found index selects the
            // matching enum value.
            itm = iinfsyms[index];
            return true;
        }
        else
        {
            itm = iinfsyms[0];  // just to keep the .net compiler happy; this return value should never be inspected
            return false;
        }
    }

    /// <summary>
    /// Search the information info item associated with a long integer information type by name.
    /// </summary>
    /// <param name="infname">Name of the information item.</param>
    /// <param name="itm">Corresponding enum</param>
    /// <returns>true if the item exists</returns>
    protected internal static bool getlintinf(string infname, out liinfitem itm)
    {
        // Searches the long integer names in the same way. For example, "rdNumanz" maps to
        // liinfitem.rd_numanz through the shared index.
        int index = Array.BinarySearch(liinfnames, infname, StringComparer.Ordinal);
        if (index >= 0)
        {
            itm = liinfsyms[index];
            return true;
        }
        else
        {
            // As in the other two lookups, a failed search still fills itm with the first entry,
            // so only the false return marks the miss.
            itm = liinfsyms[0];  // just to keep the .net compiler happy; this return value should never be inspected
            return false;
        }
    }


}
