using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.MasterDataBindings
{
	/// <summary>
	/// An object of the data-exchange rules reference (master data bindings,
	/// SystemParameterGroups.MasterDataBindings); the libraries' usage rules link to one as their rule.
	/// </summary>
	public class MasterDataBindingReferenceObject : ReferenceObject
	{
		internal MasterDataBindingReferenceObject(Reference reference)
			: base(reference)
		{
		}
	}
}
