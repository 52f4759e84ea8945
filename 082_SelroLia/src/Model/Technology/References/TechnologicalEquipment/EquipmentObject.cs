/*
 * Wraps an equipment record as typed properties. Each field is read and written through the
 * object's parameter indexer using a Guid from EquipmentFields, and the production unit is read as
 * a linked object. The setup-instructions and tools-complete links return null when their group is
 * missing. FillLoadSettings adds the relation chain from the production unit through its users to
 * work-time intervals to the given load settings.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Technology.References;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
namespace SelroLia.Model.Technology.References.TechnologicalEquipment
{
    public class EquipmentObject : TechnologicalEquipmentReferenceObject
    {
        internal EquipmentObject(TechnologicalEquipmentReference reference) : base(reference) { }

        #region public enum EquipmentFields

        public static class EquipmentFields
        {
            public static readonly Guid OperationCode                   = new Guid("f44cfd77-fd15-482d-a10e-b1f29b926228");
            public static readonly Guid ProfessionCode                 = new Guid("c46f02a2-4f4c-4882-ba52-6c86b7f3d074");
            public static readonly Guid WorkerClass                    = new Guid("d83d3d55-0bd9-4dea-bbc3-39f8d0697853");
            public static readonly Guid MechanizationRange           = new Guid("a8049e05-3cfb-4a36-91c9-ff85162c0bf4");
            public static readonly Guid WorkEnvironment             = new Guid("aa5928b3-2e56-47ea-ad2d-d8348e2c07dd");
            public static readonly Guid NormHourCost        = new Guid("1a872853-48a1-424d-9e64-97fe72c9c04d");
            /// <summary>
            /// Производственное подразделение
            /// </summary>
            public static readonly Guid ProductionUnit = new Guid("e619155b-e4a6-4618-8351-f7f5830a749d");
        }

        /// <summary>
        /// Код операции
        /// </summary>
        public string OperationCode
        {
            // String fields return the parameter's ToString, so the text depends on the
            // parameter's own formatting, while the setters assign the raw value.
            get { return this[EquipmentFields.OperationCode].ToString(); }
            set { this[EquipmentFields.OperationCode].Value = value; }
        }

        /// <summary>
        /// Код профессии
        /// </summary>
        public string ProfessionCode
        {
            get { return this[EquipmentFields.ProfessionCode].ToString(); }
            set { this[EquipmentFields.ProfessionCode].Value = value; }
        }

        /// <summary>
        /// Разряд работы
        /// </summary>
        public int WorkerClass
        {
            // Numeric fields are read through GetInt32 and GetDouble, and the setters assign the
            // number to Value.
            get { return this[EquipmentFields.WorkerClass].GetInt32(); }
            set { this[EquipmentFields.WorkerClass].Value = value; }
        }

        /// <summary>
        /// Коэффициент механизированности
        /// </summary>
        public double MechanizationRange
        {
            get { return this[EquipmentFields.MechanizationRange].GetDouble(); }
            set { this[EquipmentFields.MechanizationRange].Value = value; }
        }

        /// <summary>
        /// Код условий выполнения операции
        /// </summary>
        public string WorkEnvironment
        {
            get { return this[EquipmentFields.WorkEnvironment].ToString(); }
            set { this[EquipmentFields.WorkEnvironment].Value = value; }
        }

        /// <summary>
        /// Стоимость рабочего часа
        /// </summary>
        public double NormHourCost
        {
            get { return this[EquipmentFields.NormHourCost].GetDouble(); }
            set { this[EquipmentFields.NormHourCost].Value = value; }
        }

        /// <summary>
        /// Производственное подразделение
        /// </summary>
        public ProductionUnit ProductionUnit
        {
            get
            {
                // The ProductionUnit key from EquipmentFields serves here as a link key. The first
                // linked object is used, and anything that is not a ProductionUnit gives null.
                if (TryGetObjects(EquipmentFields.ProductionUnit, out var linkedObjects))
                {
                    return linkedObjects.FirstOrDefault() as ProductionUnit;
                }
                return null;
            }
        }

        #endregion

        #region public enum EquipmentRelations

        public static class EquipmentRelations
        {
            /// <summary>
            /// Карта наладки
            /// </summary>
            public static readonly Guid Instructions = new Guid("ac6fd015-3dbf-41fe-b0cb-7beae1b0b036");
            public static readonly Guid ToolsComplete = new Guid("d9d958e1-8f13-495c-adf1-6dd22c7d667c");
        }
        #endregion

        /// <summary>
        /// The group is checked first, so a missing group yields null rather than indexing an
        /// absent group.
        /// </summary>
        public OneToManyLink InstructionsLink =>
            Links.ToMany.LinkGroups.Find(EquipmentRelations.Instructions) == null
                ? null
                : Links.ToMany[EquipmentRelations.Instructions] as OneToManyLink;

        /// <summary>
        /// Unlike InstructionsLink, the indexer result is returned without a type check.
        /// </summary>
        public OneToOneLink ToolsCompleteLink =>
            Links.ToOne.LinkGroups.Find(EquipmentRelations.ToolsComplete) == null
                ? null
                : Links.ToOne[EquipmentRelations.ToolsComplete];

        /// <summary>
        /// Builds a three-level chain in the given settings: the production unit, then its Users
        /// relation, then WorkTimeIntervals under that. Each null-conditional stops the chain if
        /// the previous level returned null.
        /// </summary>
        public static void FillLoadSettings(LoadSettings settings)
        {
            var productionUnitLink = settings.AddRelation(EquipmentFields.ProductionUnit);
            // The variable named organizationLink holds the Users level of the chain.
            var organizationLink = productionUnitLink?.AddRelation(SelroLia.DOCs.References.WorkTime.WorkTimeReferenceObject.RelationKeys.Users);
            organizationLink?.AddRelation(SelroLia.DOCs.References.WorkTime.WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals);
        }
    }
}
