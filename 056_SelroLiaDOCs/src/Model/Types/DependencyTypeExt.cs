/*
 * Classifies dependency types. ParentToChild is hierarchy, Synchronization is neither link nor
 * hierarchy, and every other value is a link. GetLinkTypes and GetNotLinkTypes split all enum
 * values by IsLink. GetString maps each type to its localized text.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Types
{
    public static class DependencyTypeExt
    {
        /// <summary>
        /// Any enum value other than the two excluded ones counts as a link, including values added
        /// to the enum later.
        /// </summary>
        public static bool IsLink(this DependencyType type)
        {
            return type != DependencyType.ParentToChild && type != DependencyType.Synchronization;
        }

        public static bool IsLinkOrHierarchy(this DependencyType type)
        {
            return type != DependencyType.Synchronization;
        }

        /// <summary>
        /// A missing type is treated like a link.
        /// </summary>
        public static bool IsNullOrLink(this DependencyType? type)
        {
            return !type.HasValue || type.Value.IsLink();
        }

        public static IEnumerable<DependencyType> GetNotLinkTypes()
        {
            // Values come in Enum.GetValues order, and the sequence is produced lazily on each
            // enumeration.
            foreach (DependencyType type in Enum.GetValues(typeof(DependencyType)))
            {
                if (!type.IsLink())
                    yield return type;
            }
        }

        public static IEnumerable<DependencyType> GetLinkTypes()
        {
            foreach (DependencyType type in Enum.GetValues(typeof(DependencyType)))
            {
                if (type.IsLink())
                    yield return type;
            }
        }

        public static string GetString(this DependencyType type)
        {
            switch (type)
            {
                case DependencyType.FinishToStart: return Texts.DependencyFinishToStart;
                case DependencyType.FinishToFinish: return Texts.DependencyFinishToFinish;
                case DependencyType.StartToStart: return Texts.DependencyStartToStart;
                case DependencyType.StartToFinish: return Texts.DependencyStartToFinish;
                case DependencyType.ParentToChild: return Texts.DependencyParentToChild;
                case DependencyType.Synchronization: return Texts.DependencySynchronization;
                // Values without a text get an empty string.
                default: return string.Empty;
            }
        }
    }
}
