/*
 * Server error carrying the ErrorDeactivatingReference message and the ReferenceDeactivationError
 * fault type.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ReferenceDeactivationException : ServerErrorException
	{
		public ReferenceDeactivationException()
            : base(Messages.ErrorDeactivatingReference, FaultType.ReferenceDeactivationError)
		{
		}
	}
}
