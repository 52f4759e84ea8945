/*
 * Header variant that reports IsStatic as true. Unlike the base class it has no constructor
 * without a name, though that name may still be null.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    public class ToolGroupStaticHeader : ToolGroupHeader
    {
        public ToolGroupStaticHeader(string name, Type groupType, params ToolGroupHeader[] subGroups)
            : base(name, groupType, subGroups)
        { }

        public ToolGroupStaticHeader(string name, IconImage icon, Type groupType, params ToolGroupHeader[] subGroups)
            : base(name, icon, groupType, subGroups)
        { }

        public override bool IsStatic
        {
            get { return true; }
        }
    }
}
