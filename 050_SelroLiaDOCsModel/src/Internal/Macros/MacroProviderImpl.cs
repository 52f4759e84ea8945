using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Internal.Macros
{
	/// <summary>
	/// The plain macro provider: the scripting surface of <see cref="MacroProvider"/> over a context,
	/// with no macro body of its own. Used where the surface is reached without a compiled macro
	/// (flowcharts, calls of provider members by name).
	/// </summary>
	internal sealed class MacroProviderImpl : MacroProvider
	{
		public MacroProviderImpl(MacroContext context)
			: base(context)
		{
		}
	}
}
