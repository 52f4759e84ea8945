/*
 * Represents one material attached to a technological operation: it reads the consumption norm,
 * normalisation unit and name parameters by Guid, and resolves three one-to-one links to a
 * material, a unit of measure and a production unit. Link access has two layers: the OneToOneLink
 * properties return null when the object's class has no such link group, and the Linked properties
 * unwrap them, returning null for a missing link or a linked object of another type. Saving or
 * deleting the object notifies its master object. Through ITechnologicalMaterialParametersProvider
 * it exposes the same data under common names and throws for the workpiece and cost fields it does
 * not hold.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Класс представляет материал технологической операции
    /// </summary>
    public class TechnologicalOperationMaterial : SpecialReferenceObject<TechnologicalOperationMaterialReference>, ITechnologicalMaterialParametersProvider, ITechnologicalObjectParametersProvider
    {
        #region Константы
        /// <summary>
        /// Guid identifiers of the parameters and link groups; every accessor below is keyed by
        /// these, so a change here must still match the identifiers the underlying object actually
        /// holds.
        /// </summary>
        private static class MaterialParameters
        {
            /// <summary>
            /// Норма расхода
            /// </summary>
            public static readonly Guid ExpenseNorm = new Guid("DF9D0B1B-9EB4-4F12-92E1-FA4694954CA0");
            /// <summary>
            /// Единица нормирования
            /// </summary>
            public static readonly Guid EN = new Guid("CDE55915-24C5-43D2-ABE4-C83A39882A9D");
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("1A41ED49-CED8-487A-8B23-B5EAA08A21FC");
            /// <summary>
            /// Материал технологической операции - ЛИНК материал (ТПС)
            /// </summary>
            public static readonly Guid TPOperLinksMaterial = new Guid("6D0C3A77-58CB-4A26-B4A5-B7C2C29495EA");
            /// <summary>
            /// Материал технологической операции - ЛИНК единица измерения
            /// </summary>
            public static readonly Guid TPOperMaterialLinksUnit = new Guid("657ECBCA-1314-4062-B3AD-A433A9133A6F");
            /// <summary>
            /// Материал технологической операции - ЛИНК производственное подразделение
            /// </summary>
            public static readonly Guid TPOperMaterialLinksFactory = new Guid("6AE51693-AE87-4454-B1D2-6DC0D12094FD");
        }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reference">Классификация</param>
        internal TechnologicalOperationMaterial(TechnologicalOperationMaterialReference reference) :
            base(reference)
        { }

        #region Ссылки (LINK)
        /// <summary>
        /// Материал технологической операции
        /// </summary>
        public OneToOneLink TPOperLinksMaterial
        {
            // The link group is looked up first so that a class without this link yields null; the
            // ToOne indexer is only reached when the group exists.
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPOperLinksMaterial) == null ? null : this.Links.ToOne[MaterialParameters.TPOperLinksMaterial]; }
        }

        /// <summary>
        /// Материал технологической операции - ЛИНК единица измерения
        /// </summary>
        public OneToOneLink TPOperMaterialLinksUnit
        {
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPOperMaterialLinksUnit) == null ? null : this.Links.ToOne[MaterialParameters.TPOperMaterialLinksUnit]; }
        }

        /// <summary>
        /// Материал технологической операции - ЛИНК Производственное подразделение
        /// </summary>
        public OneToOneLink TPOperMaterialLinksFactory
        {
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPOperMaterialLinksFactory) == null ? null : this.Links.ToOne[MaterialParameters.TPOperMaterialLinksFactory]; }
        }
        #endregion

        #region Linked Object
        /// <summary>
        /// Материал технологической операции
        /// </summary>
        public SelroLia.DOCs.Model.References.ReferenceObject LinkedMaterial
        {
            get 
            {
                if (this.TPOperLinksMaterial == null)
                    return null;

                // The material is returned as a plain ReferenceObject with no cast, unlike the
                // unit and production-unit getters below.
                return this.TPOperLinksMaterial.LinkedObject; 
            }
        }

        /// <summary>
        /// Единица измерения
        /// </summary>
        public SelroLia.DOCs.Model.References.Units.Unit LinkedUnit
        {
            get
            {
                if (this.TPOperMaterialLinksUnit == null)
                    return null;

                // The as-cast gives null when the linked object is not a Unit, so a missing link
                // and a wrongly typed one look the same to callers.
                return this.TPOperMaterialLinksUnit.LinkedObject as SelroLia.DOCs.Model.References.Units.Unit;
            }
        }

        /// <summary>
        /// Производственное подразделение
        /// </summary>
        public SelroLia.DOCs.Model.References.Users.ProductionUnit LinkedOPP
        {
            get 
            {
                if (this.TPOperMaterialLinksFactory == null)
                    return null;

                return this.TPOperMaterialLinksFactory.LinkedObject as SelroLia.DOCs.Model.References.Users.ProductionUnit; 
            }
        }
        #endregion

        #region Параметры
        /// <summary>
        /// Норма расхода
        /// </summary>
        public DoubleParameter ExpenseNorm
        {
            // Like the other parameter getters, this is a hard cast that throws
            // InvalidCastException if the stored value has a different parameter type.
            get { return (DoubleParameter)this.ParameterValues[MaterialParameters.ExpenseNorm]; }
        }

        /// <summary>
        /// Единица нормирования
        /// </summary>
        public Int32Parameter EN
        {
            get { return (Int32Parameter)this.ParameterValues[MaterialParameters.EN]; }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public StringParameter Name
        {
            get { return (StringParameter)this.ParameterValues[MaterialParameters.Name]; }
        }
        #endregion

        protected override void OnDelete()
        {
            base.OnDelete();
            // Called after base.OnDelete, so the master object is notified only once the base
            // deletion handling has run; null is passed as the changed parameter.
            this.MasterObject.OnParameterChanged(null);
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            // The same notification follows a save, for new and existing records alike, since
            // isAdded is only forwarded to the base and not checked here.
            this.MasterObject.OnParameterChanged(null);
        }

        #region ITechnologicalMaterialParametersProvider
        /// <summary>
        /// The getter relies on StringParameter converting implicitly to string; the setter writes
        /// through the parameter's Value and does not replace the parameter object.
        /// </summary>
        string ITechnologicalMaterialParametersProvider.Name { get => Name; set => Name.Value = value; }
        /// <summary>
        /// Maps the interface's consumption rate onto ExpenseNorm, reading through the implicit
        /// conversion and writing through Value; setting 2.5 stores 2.5 in the expense-norm
        /// parameter.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.ConsumptionRate { get => ExpenseNorm; set => ExpenseNorm.Value = value; }
        /// <summary>
        /// UnitRationing maps onto the EN integer parameter in the same read and write pattern.
        /// </summary>
        int ITechnologicalMaterialParametersProvider.UnitRationing { get => EN; set => EN.Value = value; }
        /// <summary>
        /// The workpiece and cost data are kept by the process's materials only; an operation's or
        /// step's material has no such fields.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.CostPerPart { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// Like CostPerPart, these workpiece fields throw NotSupportedException on both read and
        /// write, so generic code working through the interface must not touch them for an
        /// operation material.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.UtilizationFactor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceMass { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceLenght { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceWidth { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        int ITechnologicalMaterialParametersProvider.NumberOfPartsProducedFromWorkpiece { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// This is read-only: the unit comes from the unit link and is null when that link group is
        /// missing or the linked object is not a Unit.
        /// </summary>
        SelroLia.DOCs.Model.References.Units.Unit ITechnologicalMaterialParametersProvider.ConsumptionRateUnit { get => LinkedUnit; }
        /// <summary>
        /// Supplier is the linked production unit, returned as its UserReferenceObject base type,
        /// and it is null under the same conditions as LinkedOPP.
        /// </summary>
        UserReferenceObject ITechnologicalMaterialParametersProvider.Supplier { get => LinkedOPP; }
        #endregion
    }
}
