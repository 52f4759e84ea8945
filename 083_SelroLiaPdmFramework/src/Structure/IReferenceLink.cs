/*
 * A link to a reference by Guid at an integer position.
 */
using System;

namespace SelroLia.PdmFramework.Structure
{
	public interface IReferenceLink
	{
		Int32 Position { get; }
		Guid Guid { get; }
	}
}
