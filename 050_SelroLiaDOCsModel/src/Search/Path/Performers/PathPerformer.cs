/*
 * Base class and factory for the objects that evaluate a resolved reference path against one
 * object. Build picks a concrete performer from the settings' Type. For link-based kinds it
 * further splits on IsToManyLinks into a to-one or a to-many variant. Each performer fixes, at
 * construction, how it finds the object to read from: the reference object itself, or the complex
 * hierarchy link. Subclasses must implement single-value access. Whole-value access falls back to
 * that unless a subclass overrides it.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    public abstract class PathPerformer
    {
        /// <summary>
        /// Chosen once in the constructor from FromHierarchy, so per-call evaluation does not
        /// branch on that flag.
        /// </summary>
        protected readonly Func<ReferenceObject, ComplexHierarchyLink, DesktopObject> _getMaster;

        public abstract (Type DataType, Structure.ParameterType ParameterType) GetValueLanguageType();

        public abstract (Type DataType, Structure.ParameterType ParameterType) GetOneValueLanguageType();

        public abstract object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null);

        protected PathPerformer(PathPerformerSettings settings)
        {
            _getMaster = settings.FromHierarchy
                ? new Func<ReferenceObject, ComplexHierarchyLink, DesktopObject>(GetMasterHierarchy)
                : GetMasterObject;
        }

        /// <summary>
        /// Each Build helper casts settings to the class that matches its Type. A settings object
        /// whose Type disagrees with its class throws InvalidCastException.
        /// </summary>
        public static PathPerformer Build(PathPerformerSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            switch (settings.Type)
            {
                case PathPerformerType.Parameter:
                    return new ParameterPathPerformer(settings);
                case PathPerformerType.Link:
                    return BuildLink(settings);
                case PathPerformerType.LinkParameter:
                    return BuildLinkParameter(settings);
                case PathPerformerType.Links:
                    return BuildLinks(settings);
                case PathPerformerType.LinksParameter:
                    return BuildLinksParameter(settings);
                case PathPerformerType.AllChildren:
                    return new AllChildrenPathPerformer(settings);
                case PathPerformerType.LinksWithAllChildren:
                    return new LinksWithAllChildrenPathPerformer(settings);
                // Any Type value not handled above is rejected here, with the enum's text as the
                // message.
                default: throw new NotSupportedException(settings.Type.EnumToString());
            }
        }

        private static PathPerformer BuildLink(PathPerformerSettings settings)
        {
            var linkSettings = (LinkPathPerformerSettings)settings;
            if (!linkSettings.IsToManyLinks)
            {
                return new ToOneLinkPathPerformer(linkSettings);
            }
            return new ToManyLinkPathPerformer(linkSettings);
        }

        private static PathPerformer BuildLinkParameter(PathPerformerSettings settings)
        {
            var linkParameterSettings = (LinkParameterPathPerformerSettings)settings;
            if (!linkParameterSettings.IsToManyLinks)
            {
                return new ToOneLinkParameterPathPerformer(linkParameterSettings);
            }
            return new ToManyLinkParameterPathPerformer(linkParameterSettings);
        }

        private static PathPerformer BuildLinks(PathPerformerSettings settings)
        {
            var linksSettings = (LinksPathPerformerSettings)settings;
            if (!linksSettings.IsToManyLinks)
            {
                return new ToOneLinksPathPerformer(linksSettings);
            }
            return new ToManyLinksPathPerformer(linksSettings);
        }

        private static PathPerformer BuildLinksParameter(PathPerformerSettings settings)
        {
            var linksParameterSettings = (LinksParameterPathPerformerSettings)settings;
            if (!linksParameterSettings.IsToManyLinks)
            {
                return new ToOneLinksParameterPathPerformer(linksParameterSettings);
            }
            return new ToManyLinksParameterPathPerformer(linksParameterSettings);
        }

        /// <summary>
        /// The default suits performers that yield a single value; collection performers override
        /// it.
        /// </summary>
        public virtual object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null) =>
            GetOneValue(referenceObject, hierarchyLink);

        /// <summary>
        /// Prefers the reference object. When that is null, hierarchyLink must not be null, because
        /// its ChildObject is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DesktopObject GetMasterObject(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink) =>
            referenceObject ?? hierarchyLink.ChildObject;

        /// <summary>
        /// Ignores the reference object and reads from the link itself, so hierarchy-table
        /// parameters come from the link rather than its child.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DesktopObject GetMasterHierarchy(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink) =>
            hierarchyLink;
    }
}
