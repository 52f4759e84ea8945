/*
 * Wraps one equipment row of a technological process as a reference object. Its own parameters are
 * read by GUID, and code, cost and type come through a one-to-one link to an equipment catalogue
 * object, with further links to a production unit and a unit. Each link is first looked up among
 * the object's link groups, so a missing group yields null instead of reaching the indexer. Saving
 * and deleting both notify the master object. When equipment is linked while the master is a
 * structured technological step, matching equipment computations are run against this row.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Technology.References;
using SelroLia.Model.Technology.References.Computations;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.References.TechnologicalEquipment;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Technology.References
{
    public class TechnologicalProcessEquipment : SpecialReferenceObject<TechnologicalProcessEquipmentReference>, ITechnologicalEquipmentParametersProvider, ITechnologicalObjectParametersProvider
	{
        internal TechnologicalProcessEquipment(TechnologicalProcessEquipmentReference reference) : base(reference)
        {
        }

        public OneToOneLink TPEquipmentLinksSTO
        {
            // Find guards the indexer: if the object has no group with this GUID, the property is
            // null and the Linked* members treat it as "nothing linked".
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPEquipmentLinksSTO) == null ? null : this.Links.ToOne[EquipmentParameters.TPEquipmentLinksSTO]; }
        }

        public OneToOneLink TPEquipmentLinksOPP
        {
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPEquipmentLinksOPP) == null ? null : this.Links.ToOne[EquipmentParameters.TPEquipmentLinksOPP]; }
        }

        public OneToOneLink TPEquipmentLinksUnit
        {
            get { return this.Links.ToOne.LinkGroups.Find(EquipmentParameters.TPEquipmentLinksUnit) == null ? null : this.Links.ToOne[EquipmentParameters.TPEquipmentLinksUnit]; }
        }

        public ReferenceObject LinkedSTOObject
        {
            get { return this.TPEquipmentLinksSTO == null ? null : this.TPEquipmentLinksSTO.LinkedObject; }
            // The null-conditional call makes assignment a no-op when the STO link group is
            // absent.
            set { this.TPEquipmentLinksSTO?.SetLinkedObject(value); }
        }

        public ProductionUnit LinkedOPPObject
        {
            // The as-cast yields null for a linked object that is not a ProductionUnit.
            get { return this.TPEquipmentLinksOPP == null ? null : this.TPEquipmentLinksOPP.LinkedObject as ProductionUnit; }
        }

        public Unit LinkedUnit
        {
            // A hard cast, so a linked object that is not a Unit throws InvalidCastException.
            get { return this.TPEquipmentLinksUnit == null ? null : (Unit)this.TPEquipmentLinksUnit.LinkedObject; }
        }

        public static class EquipmentParameters
        {
            public static readonly Guid EquipStr = new Guid("63919D08-1C93-4298-A05F-28D214DA6435");
            public static readonly Guid EquipCount = new Guid("D2706429-7CFB-44C8-926A-9B4A2905C804");
            public static readonly Guid EN = new Guid("B4234213-14A2-4B32-858D-465E6518360F");
            public static readonly Guid PosInMagazine = new Guid("45E149D8-6586-4FED-B2C6-4601271AFBB7");
            public static readonly Guid TPEquipmentLinksSTO = new Guid("4FE03AE6-98CA-41DE-86C8-4BF7FB77577F");
            public static readonly Guid TPEquipmentLinksOPP = new Guid("4F7A3AFC-FFB1-4B07-AEBA-77518D882FF4");
            public static readonly Guid TPEquipmentLinksUnit = new Guid("6018A8E0-9AC4-4288-9F95-0159EA0CCBB5");
        }

        public StringParameter EquipStr //Название оборудования
        {
            get { return (StringParameter)ParameterValues[EquipmentParameters.EquipStr]; }
        }

        public DoubleParameter EquipCount
        {
            get { return (DoubleParameter)ParameterValues[EquipmentParameters.EquipCount]; }
        }

        public Int32Parameter EN	// ЕН=КШт/КВ - переопределены в справочнике
        {
            get { return (Int32Parameter)ParameterValues[EquipmentParameters.EN]; }
        }

        public StringParameter PosInMagazine	// Позиция в магазине
        {
            get { return (StringParameter)ParameterValues[EquipmentParameters.PosInMagazine]; }
        }

        public StringParameter OPP	//ОПП
        {
            // Taken from the linked production unit's Number; null when no unit is linked.
            get { return LinkedOPPObject != null ? LinkedOPPObject.Number : null; }
        }

        public StringParameter Code	//Код из справочника СТО
        {
            // Code and Cost are read live from the linked STO object's STOCode and STOCost
            // parameters.
            get { return LinkedSTOObject != null ? (StringParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCode] : null; }
        }

        public DoubleParameter Cost	//Цена из справочника СТО
        {
            get { return LinkedSTOObject != null ? (DoubleParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCost] : null; }
        }

        public Int32 Type	//Код типа для таблицы БД из справочника СТО
        {
            // Zero when no STO object is linked; otherwise the number is derived from the linked
            // object's class.
            get { return LinkedSTOObject != null ? STOReferenceParameters.GetTypeNumber(LinkedSTOObject.Class) : 0; }
        }

        protected override void OnDelete()
        {
            // The master is notified only after base deletion, with null in place of a specific
            // parameter.
            base.OnDelete();

            // Посылаем сообщение об изменении состава объекта в справочнике
            this.MasterObject.OnParameterChanged(null);
        }

        protected override void OnSave(bool isAdded)
        {
            // Runs for both new and existing rows, since isAdded is only passed on to the base
            // class.
            base.OnSave(isAdded);
            // Посылаем сообщение об изменении состава объекта в справочнике
            this.MasterObject.OnParameterChanged(null);
        }

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);

            // Reacts only when the master is a StructuredTechnologicalStep and the changed link is
            // this row's STO link; changes to the OPP or unit links are ignored.
            if (this.MasterObject is StructuredTechnologicalStep && link == TPEquipmentLinksSTO)
            {
                // A change that only removes the linked object triggers no computations.
                if (addedObject == null)
                {
                    return;
                }
                else
                {
                    // Every NewEquipmentComputation object in the computations reference is
                    // considered. OfType keeps only those that really are
                    // NewEquipmentComputationObject.
                    foreach (NewEquipmentComputationObject fakeComputation in ComputationsReference.Instance.Find(
                        new[] { ComputationsReference.Instance.Classes.NewEquipmentComputation }).OfType<NewEquipmentComputationObject>())
                    {
                        // A computation with no filter runs for any equipment. Otherwise the
                        // filter is matched against LinkedSTOObject read from the link, not
                        // against addedObject.
                        if (fakeComputation.Filter == null ||
                            fakeComputation.Filter.Match(this.LinkedSTOObject, null))
                        {
                            // Each computation receives a context built around this row, so the
                            // macro works on this equipment entry.
                            fakeComputation.Run(new MacroContext(this));
                        }
                    }
                }
            }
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
            // Returns an empty string when there is no equipment, when its class is not an
            // accessory type, or when the catalogue link is empty. Otherwise it returns the
            // catalogue object's class name.
            get
            {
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
