/*
 * Defines the tables reference and the nested factory that builds it together with its TablesTypes
 * tree from one master parameter group. Each TablesType class yields a TablesReferenceObject.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.Common.Services;

namespace SelroLia.Model.Technology.References.TechnologyElements.Tables
{
    public class TablesReference : SpecialReference<TablesReferenceObject>
    {
        public class Factory : SpecialReferenceFactory<TablesReference, TablesTypes>
        {
            internal Factory()
            {
            }

            public override TablesReference CreateReference(ParameterGroup masterGroup)
            {
                return new TablesReference(masterGroup);
            }

            public override TablesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new TablesTypes(masterGroup);
            }
        }

        public static readonly Guid ReferenceId = new Guid("172298d8-4164-4668-a444-a957b3b3ec2c");


        /// <summary>
        /// The constructor is private, so only the nested factory creates instances.
        /// </summary>
        private TablesReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new TablesTypes Classes
        {
            get
            {
                return (TablesTypes)base.Classes;
            }
        }

        protected override TablesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any TablesType gives a record without a check of IsTables; any other class gives
            // null.
            var tablesType = classObject as TablesType;

            if (tablesType == null)
            {
                return null;
            }

            return new TablesReferenceObject(this);
        }
    }
}
