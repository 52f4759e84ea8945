/*
 * Wraps one equipment row of a technological operation as a reference object. The row's own
 * parameters (name, count, EN, magazine position) are read by GUID. Code, cost and type come
 * through a one-to-one link to an equipment catalogue object, and further links lead to a
 * production unit, a unit and a list of workers. The explicit
 * ITechnologicalEquipmentParametersProvider members write through to the same parameters and the
 * same catalogue link. Deleting the row notifies the owning master object.
 */
using System;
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
    public class TechnologicalOperationEquipment : SpecialReferenceObject<TechnologicalOperationEquipmentReference>, ITechnologicalEquipmentParametersProvider, ITechnologicalObjectParametersProvider
    {
        internal TechnologicalOperationEquipment(TechnologicalOperationEquipmentReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Taken straight from the one-to-one link indexer by its GUID; the Linked* properties
        /// below treat a null link as "nothing linked".
        /// </summary>
        public OneToOneLink TPOperEquipmentLinksSTO
        {
            get { return this.Links.ToOne[EquipmentParameters.TPOperEquipmentLinksSTO]; }
        }

        public OneToOneLink TPOperEquipmentLinksOPP
        {
            get { return this.Links.ToOne[EquipmentParameters.TPOperEquipmentLinksOPP]; }
        }

        public OneToOneLink TPOperEquipmentLinksUnit
        {
            get { return this.Links.ToOne[EquipmentParameters.TPOperEquipmentLinksUnit]; }
        }

        /// <summary>
        /// Keyed by a group GUID from OperationEquipmentOneToManyGroups, not from
        /// EquipmentParameters.
        /// </summary>
        public OneToManyRelation TPOperEquipLinksWorkers
        {
            get { return this.Links.ToMany[OperationEquipmentOneToManyGroups.TPOperEquipLinksWorkers]; }
        }

        /// <summary>
        /// When the link is null the getter yields null and the setter does nothing, because of the
        /// null-conditional call.
        /// </summary>
        public ReferenceObject LinkedSTOObject
        {
            get { return this.TPOperEquipmentLinksSTO == null ? null : this.TPOperEquipmentLinksSTO.LinkedObject; }
            set { this.TPOperEquipmentLinksSTO?.SetLinkedObject(value); }
        }

        public ProductionUnit LinkedOPPObject
        {
            // The as-cast turns a linked object that is not a ProductionUnit into null, which
            // looks the same as an empty link.
            get { return this.TPOperEquipmentLinksOPP == null ? null : this.TPOperEquipmentLinksOPP.LinkedObject as ProductionUnit; }
        }

        public Unit LinkedUnit
        {
            // Unlike LinkedOPPObject this is a hard cast, so a linked object of another type
            // throws InvalidCastException.
            get { return this.TPOperEquipmentLinksUnit == null ? null : (Unit)this.TPOperEquipmentLinksUnit.LinkedObject; }
        }

        /// <summary>
        /// GUIDs that address this class's parameters and link groups in the stored reference.
        /// </summary>
        public static class EquipmentParameters
        {
            public static readonly Guid EquipStr = new Guid("81E4363D-E363-422B-8C98-C15011654F4B");
            public static readonly Guid EquipCount = new Guid("5943CFDA-C73B-4B94-B721-DA428FE4546F");
            public static readonly Guid EN = new Guid("0B205A08-C6DB-4369-B84D-629C076FEA75");
            public static readonly Guid PosInMagazine = new Guid("32A422A7-1F87-4FD3-B995-D6BE762B7B92");
            public static readonly Guid TPOperEquipmentLinksSTO = new Guid("BFB9B583-4ADC-49FB-AE82-BC6AF0E4D6B5");
            public static readonly Guid TPOperEquipmentLinksOPP = new Guid("CC7985FB-CD17-407A-BC9D-9CFF7C8654A6");
            public static readonly Guid TPOperEquipmentLinksUnit = new Guid("D47646A1-CB57-472B-A61F-F81D4F537C48");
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
            // Read from the linked production unit's Number rather than from this object; null
            // when no unit is linked.
            get { return LinkedOPPObject != null ? LinkedOPPObject.Number : null; }
        }

        public StringParameter Code	//Код из справочника оборудования
        {
            // Code and Cost read STOCode and STOCost from the linked equipment object, so they
            // follow whatever object the link currently points at.
            get { return LinkedSTOObject != null ? (StringParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCode] : null; }
        }

        public DoubleParameter Cost	//Цена из справочника оборудования
        {
            get { return LinkedSTOObject != null ? (DoubleParameter)LinkedSTOObject.ParameterValues[STOReferenceParameters.STOCost] : null; }
        }

        public Int32 Type	//Код типа для таблицы БД из справочника оборудования
        {
            // Zero means no equipment is linked; otherwise the number comes from the linked
            // object's class.
            get { return LinkedSTOObject != null ? STOReferenceParameters.GetTypeNumber(LinkedSTOObject.Class) : 0; }
        }


        protected override void OnDelete()
        {
            // Base deletion runs first; the master is then told that its composition changed, with
            // null rather than a specific parameter.
            base.OnDelete();

            // Посылаем сообщение об изменении состава объекта в справочнике
            this.MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// Reading relies on StringParameter's conversion to string; writing sets the Value of the
        /// EquipStr parameter itself.
        /// </summary>
        string ITechnologicalEquipmentParametersProvider.Name
        {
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
            // Routed through LinkedSTOObject, so the assignment is lost when the STO link is null.
            set { this.LinkedSTOObject = value; }
        }

        string ITechnologicalEquipmentParametersProvider.CatalogueAccessorieClass
        {
            // Returns an empty string when nothing is linked, when the link target is not
            // equipment, when the equipment's class is not an accessory type, or when the
            // accessory's catalogue link is empty. Otherwise it returns the class name of the
            // catalogue object.
            get
            {
                TechnologicalEquipmentReferenceObject equipment = this.LinkedSTOObject as TechnologicalEquipmentReferenceObject;
                if (equipment == null || !((TechnologicalEquipmentType)equipment.Class).IsAccessorieType)
                {
                    return string.Empty;
                }

                // The cast assumes that equipment of an accessory type is an AccessorieObject.
                ReferenceObject accessorieObject = ((AccessorieObject)equipment).CatalogueAccessorieLink.LinkedObject;
                return accessorieObject != null ? accessorieObject.Class.Name : string.Empty;
            }
        }

    }
}
