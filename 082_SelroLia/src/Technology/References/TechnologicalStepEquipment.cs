/*
 * Wraps one equipment row of a technological step as a reference object. Its own parameters are
 * read by GUIDs that only this class can see. Code, cost and type are read through a one-to-one
 * link to an equipment catalogue object, with further links to a production unit and a unit. Each
 * link is looked up among the object's link groups first, so a missing group yields null. Saving
 * or deleting the row tells the master object that its composition changed, and the provider
 * interface members write through to the same parameters and catalogue link.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Technology.References;
using SelroLia.Model.Technology.References.Computations;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologicalEquipment;

namespace SelroLia.Technology.References
{
    public class TechnologicalStepEquipment : SpecialReferenceObject<TechnologicalStepEquipmentReference>, ITechnologicalEquipmentParametersProvider, ITechnologicalObjectParametersProvider
    {
        internal TechnologicalStepEquipment(TechnologicalStepEquipmentReference reference) : base(reference)
        {
        }

        public OneToOneLink TPStepEquipmentLinksSTO
        {
            // Find checks that the group exists before the indexer is used; without the group the
            // property and every Linked* member built on it return null.
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPStepEquipmentLinksSTO) == null ? null : this.Links.ToOne[EquipmentParameters.TPStepEquipmentLinksSTO]; }
        }

        public OneToOneLink TPStepEquipmentLinksOPP
        {
            // The same guard as for the STO link, applied to the production unit link.
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPStepEquipmentLinksOPP) == null ? null :  this.Links.ToOne[EquipmentParameters.TPStepEquipmentLinksOPP]; }
        }

        public OneToOneLink TPStepEquipmentLinksUnit
        {
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPStepEquipmentLinksUnit) == null ? null : this.Links.ToOne[EquipmentParameters.TPStepEquipmentLinksUnit]; }
        }

        public ReferenceObject LinkedSTOObject
        {
            get { return this.TPStepEquipmentLinksSTO == null ? null : this.TPStepEquipmentLinksSTO.LinkedObject; }
            // Assignment does nothing when the STO link group is absent, because the call is
            // null-conditional.
            set { this.TPStepEquipmentLinksSTO?.SetLinkedObject(value); }
        }

        public ProductionUnit LinkedOPPObject
        {
            // The as-cast yields null for a linked object that is not a ProductionUnit, so that
            // case looks like no link.
            get { return this.TPStepEquipmentLinksOPP == null ? null : this.TPStepEquipmentLinksOPP.LinkedObject as ProductionUnit; }
        }

        public Unit LinkedUnit
        {
            // A hard cast, so a linked object that is not a Unit throws InvalidCastException
            // rather than yielding null.
            get { return this.TPStepEquipmentLinksUnit == null ? null : (Unit)this.TPStepEquipmentLinksUnit.LinkedObject; }
        }

        /// <summary>
        /// Private, so these GUIDs can be reached only through this class's own properties.
        /// </summary>
        private static class EquipmentParameters
        {
            public static readonly Guid EquipStr = new Guid("3A71D45F-2F6B-4409-B60B-4E5309B2D153");
            public static readonly Guid EquipCount = new Guid("BAA095C6-E5BF-49E8-B94D-F9344F81A6F4");
            public static readonly Guid EN = new Guid("815E4D52-A58E-487F-BA08-7E3C6FD5EE15");
            public static readonly Guid PosInMagazine = new Guid("196B5788-C52C-446F-A7F7-392E42E6C02F");
            public static readonly Guid TPStepEquipmentLinksSTO = new Guid("DCC61C9C-0F5C-4D75-9AD0-72CE26FB4BB7");
            public static readonly Guid TPStepEquipmentLinksOPP = new Guid("398A3906-34AD-431F-BE76-E7A1B8168821");
            public static readonly Guid TPStepEquipmentLinksUnit = new Guid("191FB9A8-4F8D-4473-BE98-D1F25A6561C6");
        }

        public StringParameter EquipStr //Название оборудования
        {
            get { return (StringParameter)ParameterValues[EquipmentParameters.EquipStr]; }
        }

        public DoubleParameter EquipCount
        {
            get { return (DoubleParameter)ParameterValues[EquipmentParameters.EquipCount]; }
        }

        public Int32Parameter EN    // ЕН=КШт/КВ - переопределены в справочнике
        {
            get { return (Int32Parameter)ParameterValues[EquipmentParameters.EN]; }
        }

        public StringParameter PosInMagazine   // Позиция в магазине
        {
            get { return (StringParameter)ParameterValues[EquipmentParameters.PosInMagazine]; }
        }

        public StringParameter OPP  //ОПП
        {
            // Taken from the linked production unit's Number; null when no unit is linked.
            get { return LinkedOPPObject != null ? LinkedOPPObject.Number : null; }
        }

        public StringParameter Code //Код из справочника СТО
        {
            // Code and Cost are read live from the linked STO object's STOCode and STOCost
            // parameters.
            get { return LinkedSTOObject != null ? (StringParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCode] : null; }
        }

        public DoubleParameter Cost //Цена из справочника СТО
        {
            get { return LinkedSTOObject != null ? (DoubleParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCost] : null; }
        }

        public Int32 Type   //Код типа для таблицы БД из справочника СТО
        {
            // Zero when no STO object is linked; otherwise the number is derived from the linked
            // object's class.
            get { return LinkedSTOObject != null ? STOReferenceParameters.GetTypeNumber(LinkedSTOObject.Class) : 0; }
        }

        protected override void OnDelete()
        {
            // Base deletion completes before the master is notified, with null in place of a
            // specific parameter.
            base.OnDelete();

            // Посылаем сообщение об изменении состава объекта в справочнике
            this.MasterObject.OnParameterChanged(null);
        }

        protected override void OnSave(bool isAdded)
        {
            // The notification is sent whether the row was added or edited, since isAdded only
            // goes to the base.
            base.OnSave(isAdded);
            // Посылаем сообщение об изменении состава объекта в справочнике
            this.MasterObject.OnParameterChanged(null);
        }

        string ITechnologicalEquipmentParametersProvider.Name
        {
            // Reading relies on StringParameter's conversion to string; writing sets the Value of
            // the EquipStr parameter itself.
            get { return this.EquipStr; }
            set { this.EquipStr.Value = value; }
        }

        double ITechnologicalEquipmentParametersProvider.Amount
        {
            // Reading relies on DoubleParameter's conversion to double; writing sets the
            // EquipCount parameter's Value.
            get { return this.EquipCount; }
            set { this.EquipCount.Value = value; }
        }

        TechnologicalEquipmentReferenceObject ITechnologicalEquipmentParametersProvider.Equipment
        {
            get { return this.LinkedSTOObject as TechnologicalEquipmentReferenceObject; }
            // Goes through LinkedSTOObject, so nothing is stored when the STO link group is
            // absent.
            set { this.LinkedSTOObject = value; }
        }

        string ITechnologicalEquipmentParametersProvider.CatalogueAccessorieClass
        {
            get
            {
                // Returns an empty string when there is no equipment, when its class is not an
                // accessory type, or when the catalogue link is empty. Otherwise it returns the
                // catalogue object's class name.
                TechnologicalEquipmentReferenceObject equipment = this.LinkedSTOObject as TechnologicalEquipmentReferenceObject;
                if (equipment == null || !((TechnologicalEquipmentType)equipment.Class).IsAccessorieType)
                {
                    return string.Empty;
                }

                // The cast assumes that accessory-type equipment is an AccessorieObject.
                ReferenceObject accessorieObject = ((AccessorieObject)equipment).CatalogueAccessorieLink.LinkedObject;
                return accessorieObject != null ? accessorieObject.Class.Name : string.Empty;
            }
        }

    }
}
