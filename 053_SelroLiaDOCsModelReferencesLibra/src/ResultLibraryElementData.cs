/*
 * Result of a library element operation, built and set only inside this assembly: ResultObject is
 * the object with its link, ResultType says created, reused or updated, ErrorString holds error
 * text.
 */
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
