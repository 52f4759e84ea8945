/*
 * Treats ProjectAccesses as bit flags: Add combines them, and IsSet checks that every bit of the
 * requested access is present. GetString gives localized text for single flags and Undefined for
 * combinations. GetFlags lists the enum values after the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Types
{
    public static class ProjectAccessesExt
    {
        public static ProjectAccesses Add(this ProjectAccesses source, ProjectAccesses access)
        {
            return source | access;
        }

        public static bool IsSet(this ProjectAccesses source, ProjectAccesses access)
        {
            // Example: IsSet(ReadOnly|Parameters, Parameters) is true, but IsSet(Parameters,
            // Parameters|Resources) is false. An access with no bits set always counts as set.
            return (source & access) == access;
        }

        public static string GetString(this ProjectAccesses access)
        {
            switch (access)
            {
                // Mixes of Unlimited, Parameters and Resources are listed explicitly as Undefined.
                // Every other combination also reaches the default.
                case ProjectAccesses.Unlimited | ProjectAccesses.Parameters:
                case ProjectAccesses.Unlimited | ProjectAccesses.Resources:
                case ProjectAccesses.Parameters | ProjectAccesses.Resources:
                case ProjectAccesses.Unlimited | ProjectAccesses.Parameters | ProjectAccesses.Resources:
                    return Texts.Undefined;

                case ProjectAccesses.ReadOnly: return Texts.ReadOnly;
                case ProjectAccesses.Parameters: return Texts.ParameterChanges;
                case ProjectAccesses.Children: return Texts.NestedObjects;
                case ProjectAccesses.Resources: return Texts.Resources;
                case ProjectAccesses.Unlimited: return Texts.Unlimited;
                case ProjectAccesses.Synchronization: return Texts.Detailing;
                default: return Texts.Undefined;
            }
        }

        public static IEnumerable<ProjectAccesses> GetFlags()
        {
            // Skip(1) drops the first value in Enum.GetValues order, which is sorted by numeric
            // value.
            return Enum.GetValues(typeof(ProjectAccesses)).OfType<ProjectAccesses>().Skip(1);
        }
    }
}
