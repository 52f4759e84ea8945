/*
 * Describes a tool group by its Type plus an optional name and icon, with sub-headers forming a
 * tree. Each constructor ends in the first one, which rejects a null type.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    public class ToolGroupHeader : IToolGroup
    {
        public ToolGroupHeader(Type groupType, params ToolGroupHeader[] subGroups)
        {
            GroupType = groupType ?? throw new ArgumentNullException(nameof(groupType));
            // A null params array becomes empty, so SubGroups is never null.
            SubGroups = subGroups ?? Array.Empty<ToolGroupHeader>();
        }

        public ToolGroupHeader(string name, Type groupType, params ToolGroupHeader[] subGroups)
            : this(groupType, subGroups)
        {
            Name = name;
        }

        public ToolGroupHeader(string name, IconImage icon, Type groupType, params ToolGroupHeader[] subGroups)
            : this(name, groupType, subGroups)
        {
            Icon = icon;
        }

        public string Name { get; }

        public IconImage Icon { get; }

        public Type GroupType { get; }

        public virtual bool IsStatic
        {
            get { return false; }
        }

        /// <summary>
        /// The only settable member; everything else is fixed at construction.
        /// </summary>
        public bool IsNeutral
        {
            get;
            set;
        }

        public ToolGroupHeader[] SubGroups
        {
            get;
        }

        public override string ToString()
        {
            return Name ?? GroupType?.GetType().Name;
        }
    }
}
