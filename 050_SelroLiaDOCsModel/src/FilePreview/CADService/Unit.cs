/*
 * Holds the names of a unit of measure; only assembly code sets them.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	public class Unit
	{
		public string FullName { get; internal set; }

		public string ShortName { get; internal set; }

		public string TypeName { get; internal set; }
	}
}
