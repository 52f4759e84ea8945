/*
 * Defines a reference of illustration records and the nested factory that builds it. The factory
 * creates both the reference and its IllustrationsTypes class tree from one master parameter
 * group. The reference then turns classes of that tree into IllustrationsReferenceObject records.
 * Classes narrows the base tree to IllustrationsTypes, so callers can reach the typed
 * Illustrations class.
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

namespace SelroLia.Model.Technology.References.TechnologyElements.Illustrations
{
    public class IllustrationsReference : SpecialReference<IllustrationsReferenceObject>
    {
        /// <summary>
        /// The reference and its class tree are built from the same masterGroup. The constructor is
        /// internal, so factories can only be created inside this assembly.
        /// </summary>
        public class Factory : SpecialReferenceFactory<IllustrationsReference, IllustrationsTypes>
        {
            internal Factory()
            {
            }

            public override IllustrationsReference CreateReference(ParameterGroup masterGroup)
            {
                return new IllustrationsReference(masterGroup);
            }

            public override IllustrationsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new IllustrationsTypes(masterGroup);
            }
        }

        public static readonly Guid ReferenceId = new Guid("82c29989-1f65-4c34-ba42-1054eb062709");


        private IllustrationsReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public new IllustrationsTypes Classes
        {
            get
            {
                // This is a direct cast, so a base tree of any other type throws
                // InvalidCastException.
                return (IllustrationsTypes)base.Classes;
            }
        }

        protected override IllustrationsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any IllustrationsType gets a record, whether or not it inherits the Illustrations
            // class. A class of any other type gives null instead of an exception.
            var illustrationsType = classObject as IllustrationsType;

            if (illustrationsType == null)
            {
                return null;
            }

            return new IllustrationsReferenceObject(this);
        }
    }
}
