/*
 * Server error saying that a reference must be deactivated first. The message is formatted with
 * the reference, and the reference is kept for callers.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ReferenceIsActiveException : ServerErrorException
	{
		public ReferenceIsActiveException(ReferenceInfo reference)
            : base(GetMessage(reference), FaultType.ReferenceIsActiveError)
		{
			// Runs after GetMessage has already formatted the message, because base constructor
			// arguments are evaluated first.
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			Reference = reference;
		}

		public ReferenceInfo Reference { get; internal set; }

		private static string GetMessage(ReferenceInfo reference)
		{
			return string.Format(Messages.ShouldDeactivateReference, reference);
		}
	}
}
