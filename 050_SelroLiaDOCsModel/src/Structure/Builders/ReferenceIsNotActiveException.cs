/*
 * Server error for a deactivated reference; its details name the reference when a name was given.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ReferenceIsNotActiveException : ServerErrorException
	{
		public ReferenceIsNotActiveException(string referenceName)
			: base(Messages.ErrorReferenceDeactivated, FaultType.ReferenceIsNotActiveError)
        {
			ReferenceName = referenceName;
		}

		public string ReferenceName { get; private set; }

		public override string ErrorDetails
		{
			get
			{
				// A null name falls back to the base details; otherwise the localized word for a
				// reference is followed by the quoted name.
				if (ReferenceName == null)
					return base.ErrorDetails;

				return $"{Texts.Reference} '{ReferenceName}'";
			}
		}
	}
}
