using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	public class ResourcesUsedReferenceObject : SpecialReferenceObject<ResourcesUsedReference>
	{
		internal ResourcesUsedReferenceObject(ResourcesUsedReference reference)
			: base(reference)
		{
		}
	}
}
