/*
 * Holds the constant sketch-source strings for process, operation, step and piece selection; they
 * are visible only within this assembly.
 */
namespace SelroLia.Model.Technology.Macros
{
	internal static class Strings
	{
		public static class SketchSources
		{
			public const string TechnologyProcess = "ЭскизТП";
			public const string TechnologyOperation = "ЭскизОп";
			public const string TechnologyStep = "ЭскизПр";
			public const string PieceSelection = "ЭскизВЗ";
		}
	}
}
