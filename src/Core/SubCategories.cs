/*
 * String constants for subcategory names that components can pass to the base constructor's
 * subcategory argument.
 */
namespace ALNOVIO.GH.Core
{
    public static class SubCategories
    {
        public const string Model = "Model";
        public const string Geometry = "Geometry";
        public const string Results = "Results";
        public const string Visualise = "Visualise";
        public const string Utility = "Utility";
    }
}
