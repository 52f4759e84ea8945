/*
 * Guard helpers that throw before structural changes to a parameter group. They check that the
 * group is not null, that it is a table or reference, and that its owning reference is no longer
 * in Normal activity status.
 */
using System;

using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	internal static class ParameterGroupValidator
	{
		public static void ThrowIfParameterGroupIsNull(ParameterGroup parameterGroup)
		{
			if (parameterGroup == null)
			{
				throw new ArgumentNullException(nameof(parameterGroup));
			}
		}

		public static void ThrowIfNotIsReference(ParameterGroup parameterGroup)
		{
			ThrowIfParameterGroupIsNull(parameterGroup);
			// Passes if the group type is either a table or a reference. It throws only when it is
			// neither.
			if (!parameterGroup.Type.IsTable && !parameterGroup.Type.IsReference)
			{
				throw new ArgumentException("Is not reference");
			}
		}

		public static void ThrowIfShouldDeactivateReference(ParameterGroup parameterGroup)
		{
			ThrowIfParameterGroupIsNull(parameterGroup);
			// Checks the owning ReferenceGroup's status, not this group's own. Normal status
			// counts as still active.
			if (parameterGroup.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				throw new InvalidOperationException(String.Format(Messages.ShouldDeactivateReference, parameterGroup.ReferenceGroup));
			}
		}

		public static void ThrowIfReferenceIsActive(ParameterGroup parameterGroup)
		{
			ThrowIfParameterGroupIsNull(parameterGroup);
			// Same condition as ThrowIfShouldDeactivateReference, but it throws the dedicated
			// ReferenceIsActiveException built from the ReferenceInfo instead of
			// InvalidOperationException.
			if (parameterGroup.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				throw new ReferenceIsActiveException(parameterGroup.ReferenceGroup.ReferenceInfo);
			}
		}
	}
}
