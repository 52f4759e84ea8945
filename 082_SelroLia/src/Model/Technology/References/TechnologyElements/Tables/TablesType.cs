/*
 * Wraps one class of the tables tree. IsTables tells whether the class inherits the class keyed by
 * TablesTypes.Keys.Tables.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyElements.Tables
{
    public class TablesType : ClassObject
    {
        /// <summary>
        /// The constructor accepts any ClassTree as owner, but Classes below still casts to
        /// TablesTypes.
        /// </summary>
        internal TablesType(ClassTree owner)
            : base(owner)
        {
        }

        public new TablesTypes Classes
        {
            get
            {
                return (TablesTypes)base.Classes;
            }
        }

        public Boolean IsTables
        {
            get
            {
                return IsInherit(TablesTypes.Keys.Tables);
            }
        }
    }
}
