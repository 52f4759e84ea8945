/*
 * Carries the outcome of producing a library element: the resulting object with its link, whether
 * it was created, reused or updated, and error text. Only code in this assembly can construct or
 * fill it.
 */
using SelroLia.DOCs.Application;
using SelroLia.DOCs.Model.Folders.RecentlyUsed;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Libraries.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public enum ResultType
	{
		CreatedObject,
		UseExistObject,
		UpdateExistObject
	}

	public class ResultLibraryElementData
	{
		internal ResultLibraryElementData() { }

		public ReferenceObjectWithLink ResultObject { get; internal set; }
		public ResultType ResultType { get; internal set; }
		public string ErrorString { get; internal set; }
	}
}
