/*
 * Base for result components: it places a load-case integer at input index 1, after the CDB path,
 * and then lets subclasses append inputs through RegisterResultInputParams. Subclasses call
 * GetLoadCase in SolveWithCdb. When no value arrives, it warns, returns false and leaves loadCase
 * at 0.
 */
using System.Drawing;
using Grasshopper.Kernel;

namespace ALNOVIO.GH.Base
{
    public abstract class AlnovioResultsComponent : AlnovioCdbComponent
    {
        protected AlnovioResultsComponent(string name, string nickname,
            string description, string subcategory)
            : base(name, nickname, description, subcategory) { }

        protected sealed override void RegisterExtraInputParams(
            GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Load Case", "LC",
                "Load case number", GH_ParamAccess.item);
            RegisterResultInputParams(pManager);
        }

        protected virtual void RegisterResultInputParams(
            GH_InputParamManager pManager) { }

        protected bool GetLoadCase(IGH_DataAccess DA, out int loadCase)
        {
            loadCase = 0;
            if (!DA.GetData(1, ref loadCase))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No load case supplied.");
                return false;
            }
            return true;
        }

        protected override Color IconColor => Color.FromArgb(245, 158, 11);
    }
}
