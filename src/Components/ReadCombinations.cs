/*
 * Turns the combination rules that CombinationReader extracts from a CDB into Grasshopper outputs.
 * Rule number, name and formula come out as flat lists with one item per rule. Actions, their
 * γsup, γinf and ψ0 factors, and the load cases come out as trees whose branch path is the rule
 * number. Within a branch, the four action trees are filled in one pass, so their items match
 * index by index. With no rules, a warning is raised and no output is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Reads design-combination rules (kombinits/kswkomb) from a CDB.
    /// Each rule is a data branch; its actions keep per-branch structure
    /// (GamU = γsup, GamF = γinf, Psi0 = ψ).
    /// </summary>
    public class ReadCombinations : AlnovioCdbComponent
    {
        public ReadCombinations()
            : base("Read Combinations", "Comb",
                "Read design-combination rules (action factors γsup/γinf, ψ, load cases) " +
                "from a SOFiSTiK CDB.", SubCategories.Results)
        {
        }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-200000000004");

        protected override System.Drawing.Color IconColor =>
            System.Drawing.Color.FromArgb(0xF5, 0x9E, 0x0B);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Combination rule numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "Nm", "Combination name / type (e.g. ULS STATIC)", GH_ParamAccess.list);
            pManager.AddTextParameter("Formula", "F", "Σ (γsup/γinf)·Action per rule", GH_ParamAccess.list);
            pManager.AddTextParameter("Actions", "A", "Action names per rule (branch = rule)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Gamma sup", "γu", "Unfavourable safety factor per action", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Gamma inf", "γf", "Favourable safety factor per action", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Psi0", "ψ0", "Combination value ψ0 per action", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Load Cases", "LC", "Load cases behind the rule (branch = rule)",
                GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            // All rules are read up front; their count decides between the warning and the
            // outputs.
            var rules = CombinationReader.Read(cdb);
            if (rules.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No combination rules (kwh=14) found.");
                return;
            }

            var lNr = new List<int>();
            var lName = new List<string>();
            var lFormula = new List<string>();
            var tAct = new GH_Structure<GH_String>();
            var tU = new GH_Structure<GH_Number>();
            var tF = new GH_Structure<GH_Number>();
            var tPsi = new GH_Structure<GH_Number>();
            var tLc = new GH_Structure<GH_Integer>();

            foreach (var r in rules)
            {
                lNr.Add(r.Nr);
                lName.Add(r.Name);
                lFormula.Add(r.Formula);
                // The path is the rule number itself, not the rule's position. Two rules with the
                // same number would therefore share one branch, and a rule without actions or load
                // cases adds no branch to those trees.
                var path = new GH_Path(r.Nr);
                // Appending the name and all three factors per member keeps the four trees
                // aligned. For example, the third action in branch {5} has its γsup, γinf and ψ0
                // at index 2 of branch {5} in the other trees.
                foreach (var m in r.Members)
                {
                    tAct.Append(new GH_String(m.Name), path);
                    tU.Append(new GH_Number(m.GamU), path);
                    tF.Append(new GH_Number(m.GamF), path);
                    tPsi.Append(new GH_Number(m.Psi0), path);
                }
                // Only the load case number is output. This tree's branch length follows the
                // rule's load case count, which need not equal its action count.
                foreach (var (nr, factor) in r.LoadCases)
                {
                    tLc.Append(new GH_Integer(nr), path);
                }
            }

            DA.SetDataList(0, lNr);
            DA.SetDataList(1, lName);
            DA.SetDataList(2, lFormula);
            DA.SetDataTree(3, tAct);
            DA.SetDataTree(4, tU);
            DA.SetDataTree(5, tF);
            DA.SetDataTree(6, tPsi);
            DA.SetDataTree(7, tLc);
            // Reports how many rules were read, even when some of them added no branches to the
            // trees.
            Message = $"{rules.Count} combination rules";
        }
    }
}
