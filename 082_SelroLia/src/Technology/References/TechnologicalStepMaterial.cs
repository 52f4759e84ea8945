/*
 * Represents one material attached to a technological step: it reads the consumption norm,
 * normalisation unit and name by Guid and resolves links to a material, a unit of measure and a
 * production unit. Its structure matches the operation-material wrapper, but it uses step-specific
 * Guids. OneToOneLink properties return null when the class lacks the link group, and the Linked
 * properties unwrap them, returning null for a missing link or a mistyped target. Save and delete
 * both notify the master object, and the provider interface exposes the data under shared names
 * while throwing for workpiece and cost fields.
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
    /// Класс представляет материал технологического перехода
    /// </summary>
    public class TechnologicalStepMaterial : SpecialReferenceObject<TechnologicalStepMaterialReference>, ITechnologicalMaterialParametersProvider, ITechnologicalObjectParametersProvider
    {
        #region Константы
        /// <summary>
        /// Step-level Guid keys; each one differs from its operation-level counterpart, so this
        /// class reads different parameters and links than TechnologicalOperationMaterial.
        /// </summary>
        private static class MaterialParameters
        {
            /// <summary>
            /// Норма расхода
            /// </summary>
            public static readonly Guid ExpenseNorm = new Guid("A6B81A99-286D-4F8B-9BC1-18C290434495");
            /// <summary>
            /// Единица нормирования
            /// </summary>
            public static readonly Guid EN = new Guid("7035EAA4-45DC-4B30-8CB8-8BE61CAF8A69");
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("C858A0FB-F0CF-43C7-9F07-B30FDB697A31");
            /// <summary>
            /// Материал технологической перехода - ЛИНК материал (ТПС)
            /// </summary>
            public static readonly Guid TPStepLinksMaterial = new Guid("2B51AE96-236F-4889-884C-737BEC658633");
            /// <summary>
            /// Материал технологической перехода - ЛИНК единица измерения
            /// </summary>
            public static readonly Guid TPStepMaterialLinksUnit = new Guid("65C325C9-7F54-4AFF-8088-D287C277D417");
            /// <summary>
            /// Материал технологической перехода - ЛИНК производственное подразделение
            /// </summary>
            public static readonly Guid TPStepMaterialLinksFactory = new Guid("8FCE34F3-3654-43F4-A447-1396C56A591A");
        }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reference">Классификация</param>
        internal TechnologicalStepMaterial(TechnologicalStepMaterialReference reference) :
            base(reference)
        { }

        #region Ссылки (LINK)
        /// <summary>
        /// Материал технологического перехода
        /// </summary>
        public OneToOneLink TPStepLinksMaterial
        {
            // The group lookup guards the ToOne indexer, so a class without the material link
            // returns null.
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPStepLinksMaterial) == null ? null : this.Links.ToOne[MaterialParameters.TPStepLinksMaterial]; }
        }

        /// <summary>
        /// Материал технологического перехода - ЛИНК единица измерения
        /// </summary>
        public OneToOneLink TPStepMaterialLinksUnit
        {
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPStepMaterialLinksUnit) == null ? null : this.Links.ToOne[MaterialParameters.TPStepMaterialLinksUnit]; }
        }

        /// <summary>
        /// Материал технологического перехода - ЛИНК Производственное подразделение
        /// </summary>
        public OneToOneLink TPStepMaterialLinksFactory
        {
            get { return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPStepMaterialLinksFactory) == null ? null : this.Links.ToOne[MaterialParameters.TPStepMaterialLinksFactory]; }
        }
        #endregion

        #region Linked Object
        /// <summary>
        /// Материал технологического перехода
        /// </summary>
        public SelroLia.DOCs.Model.References.ReferenceObject LinkedMaterial
        {
            get
            {
                if (this.TPStepLinksMaterial == null)
                    return null;

                // The linked material is returned uncast as a ReferenceObject, so any reference
                // object type passes through.
                return this.TPStepLinksMaterial.LinkedObject;
            }
        }

        /// <summary>
        /// Единица измерения
        /// </summary>
        public SelroLia.DOCs.Model.References.Units.Unit LinkedUnit
        {
            get
            {
                if (this.TPStepMaterialLinksUnit == null)
                    return null;

                // An as-cast to Unit gives null for a linked object of another type, the same
                // result as a missing link group.
                return this.TPStepMaterialLinksUnit.LinkedObject as SelroLia.DOCs.Model.References.Units.Unit;
            }
        }

        /// <summary>
        /// Производственное подразделение
        /// </summary>
        public SelroLia.DOCs.Model.References.Users.ProductionUnit LinkedOPP
        {
            get
            {
                if (this.TPStepMaterialLinksFactory == null)
                    return null;

                return this.TPStepMaterialLinksFactory.LinkedObject as SelroLia.DOCs.Model.References.Users.ProductionUnit;
            }
        }
        #endregion

        #region Параметры
        /// <summary>
        /// Норма расхода
        /// </summary>
        public DoubleParameter ExpenseNorm
        {
            // This is a hard cast, so a value of another parameter type under this key throws
            // InvalidCastException.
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
            // Runs after the base delete handling, so the master object learns of the removal
            // afterward; null is passed as the changed parameter.
            this.MasterObject.OnParameterChanged(null);
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            // The same notification follows every save, whether or not isAdded is true.
            this.MasterObject.OnParameterChanged(null);
        }

        #region ITechnologicalMaterialParametersProvider
        /// <summary>
        /// The read uses StringParameter's implicit conversion to string, and the write assigns
        /// Value on the existing parameter.
        /// </summary>
        string ITechnologicalMaterialParametersProvider.Name { get => Name; set => Name.Value = value; }
        /// <summary>
        /// The interface's ConsumptionRate is this step's ExpenseNorm; writing 1.2 through the
        /// interface sets the expense-norm parameter's Value to 1.2.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.ConsumptionRate { get => ExpenseNorm; set => ExpenseNorm.Value = value; }
        /// <summary>
        /// UnitRationing reads and writes the EN integer parameter.
        /// </summary>
        int ITechnologicalMaterialParametersProvider.UnitRationing { get => EN; set => EN.Value = value; }
        /// <summary>
        /// The workpiece and cost data are kept by the process's materials only; an operation's or
        /// step's material has no such fields.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.CostPerPart { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// These workpiece fields also throw NotSupportedException on get and set, so interface
        /// consumers must avoid them for step materials.
        /// </summary>
        double ITechnologicalMaterialParametersProvider.UtilizationFactor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceMass { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceLenght { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        double ITechnologicalMaterialParametersProvider.WorkpieceWidth { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        int ITechnologicalMaterialParametersProvider.NumberOfPartsProducedFromWorkpiece { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// This is read-only and comes from LinkedUnit, so it is null when the unit link is absent
        /// or not a Unit.
        /// </summary>
        SelroLia.DOCs.Model.References.Units.Unit ITechnologicalMaterialParametersProvider.ConsumptionRateUnit { get => LinkedUnit; }
        /// <summary>
        /// Supplier is the production unit from LinkedOPP, widened to UserReferenceObject, and it
        /// is null when that link is absent or holds another type.
        /// </summary>
        UserReferenceObject ITechnologicalMaterialParametersProvider.Supplier { get => LinkedOPP; }
        #endregion
    }
}
