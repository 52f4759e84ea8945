/*
 * Looks up a reference item by its Guid.
 */
using System;

namespace SelroLia.PdmFramework.Structure
{
	public interface IReferenceItemRepository
	{
		IReferenceItem FindItem(Guid guid);
	}
}
