/*
 * Settings for the all-children path step; it holds no link ids or parameter and gives the base
 * constructor its argument's default value.
 */
using System;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class AllChildrenPathPerformerSettings : PathPerformerSettings
    {
        public AllChildrenPathPerformerSettings() : base(default)
        {
        }

        public override PathPerformerType Type => PathPerformerType.AllChildren;

        public override String ToString()
        {
            return "AllChildren";
        }
    }
}
