using Xunit;

namespace SelroLia.DOCs.Tests.Helpers
{
	/// <summary>
	/// Tests that set the user's CAD installation folder (<see cref="CadProgramScope"/>) run one at a time.
	/// </summary>
	[CollectionDefinition(Name)]
	public class CadProgramCollection
	{
		public const string Name = "CAD program setting";
	}
}
