/*
 * Contract exposing a settable colour mode, legend presence, range and label, and a
 * VisSettingsData state.
 */
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    internal interface IColorPanelHost
    {
        int ColorModeState { get; set; }
        bool HasLegend { get; }
        double LegendMin { get; }
        double LegendMax { get; }
        string LegendLabel { get; }
        VisSettingsData VsState { get; }
    }
}
