/*
 * Helpers on structure types: icon copies for groups and references, and a check whether a group
 * is a given group or descends from it through its master-group chain.
 */
using System;
using System.Drawing;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class ParameterGroupExtensions
    {
        public static Icon CloneIcon(this ParameterGroup parameterGroup)
        {
            // Clone returns a separate Icon, so the caller can dispose it without affecting the
            // one held by the group.
            return (Icon)parameterGroup.Icon.InternalIcon.Clone();
        }

        public static Icon CloneIcon(this ReferenceInfo referenceInfo)
        {
            return (Icon)referenceInfo.Icon.InternalIcon.Clone();
        }

        /// <summary>
        /// Walks up MasterGroup recursively: for a group C whose master is B, whose master is A,
        /// C.IsInherit(A.Guid) checks C, then B, then A, and returns true; it returns false once a
        /// group with no master is reached.
        /// </summary>
        public static bool IsInherit(this ParameterGroup group, Guid groupGuid)
        {
            if (group.Guid == groupGuid)
            {
                return true;
            }

            var master = group.MasterGroup;
            if (master == null)
            {
                return false;
            }

            return master.IsInherit(groupGuid);
        }
    }
}
