/*
 * Class tree of the tables reference. Tables uses Find to get the class with the Tables key.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.Tables
{
    public class TablesTypes : SpecialClassTree<TablesType>
    {
        public class Keys
        {
            public static readonly Guid Tables = new Guid("51e3061e-fa56-4f63-b912-d5e003af14a5");
        }

        internal TablesTypes(ParameterGroup group) : base(group)
        {
        }

        public TablesType Tables
        {
            get
            {
                return Find(Keys.Tables);
            }
        }

        protected override TablesType CreateClassObject(Guid classGuid)
        {
            // classGuid is not used, so every class of this tree becomes a TablesType.
            return new TablesType(this);
        }
    }
}
