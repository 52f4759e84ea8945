/*
 * Describes a column that shows a parameter group's default visible parameter, formatted by a
 * display mask. GetParameterPath builds a ReferencePath for that parameter and keeps it in a
 * thread-safe cache keyed by the parameter.
 */
using System;
using System.Collections.Concurrent;

using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public sealed class DefaultVisibleParameterColumnData : BaseColumnData
    {
        public DefaultVisibleParameterColumnData() : this(string.Empty)
        {
        }

        public DefaultVisibleParameterColumnData(string displayMask)
        {
            DisplayMask = displayMask;
        }

        private readonly ConcurrentDictionary<ParameterInfo, ReferencePath> _referencePathsCache = new ConcurrentDictionary<ParameterInfo, ReferencePath>();

        public string DisplayMask { get; set; }
        public override ColumnDataType Type => ColumnDataType.DefaultVisibleParameter;
        public override bool IsEmpty => false;

        /// <summary>
        /// A group without a default visible parameter yields null. The cache key is the parameter
        /// alone, so later calls for the same parameter return the path built from the first group
        /// seen.
        /// </summary>
        public ReferencePath GetParameterPath(ParameterGroup parameterGroup)
        {
            if (parameterGroup.DefaultVisibleParameter == null)
                return null;

            return _referencePathsCache.GetOrAdd(parameterGroup.DefaultVisibleParameter, _ => CreatePath(parameterGroup));
        }

        /// <summary>
        /// One-to-many table groups get a path rooted at the group itself; other groups use
        /// ReferencePath.CreateToReferenceGroup.
        /// </summary>
        private static ReferencePath CreatePath(ParameterGroup group)
        {
            if (!group.IsTableOneToMany)
                return ReferencePath.CreateToReferenceGroup(group.DefaultVisibleParameter);

            var path = new ReferencePath(group);
            path.AddParameter(group.DefaultVisibleParameter);
            return path;
        }

        /// <summary>
        /// The clone starts with an empty path cache.
        /// </summary>
        public override object Clone()
        {
            return new DefaultVisibleParameterColumnData(DisplayMask);
        }
    }
}
