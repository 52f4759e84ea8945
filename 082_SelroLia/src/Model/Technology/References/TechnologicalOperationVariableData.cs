/*
 * Models one record of per-operation variable data: a name, the two double values Tsht and Tpz,
 * and a DSE group identifier, each read as a typed parameter looked up by a Guid from FieldKeys.
 * It also exposes two linked objects, read and written through RelationKeys. Its master object is
 * treated as the typical technology operation it belongs to. On delete, it first removes matching
 * step variable data from every step of that operation. The nested Parameters class makes sure the
 * DSE group field is built as a DSEGroupParameter, so the DSEGroupId property's cast succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
    public class TechnologicalOperationVariableData : SpecialReferenceObject<TechnologicalOperationVariableDataReference>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        internal TechnologicalOperationVariableData(TechnologicalOperationVariableDataReference reference) : base(reference) { }

        /// <summary>
        /// Тип объекта
        /// </summary>
        public new TechnologicalOperationVariableDataType Class => (TechnologicalOperationVariableDataType)base.Class;

        #region Параметры

        /// <summary>
        /// Наименование
        /// </summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// Штучное время
        /// </summary>
        public DoubleParameter Tsht => (DoubleParameter)this[FieldKeys.Tsht];

        /// <summary>
        /// Подготовительно-заключительное время
        /// </summary>
        public DoubleParameter Tpz => (DoubleParameter)this[FieldKeys.Tpz];

        /// <summary>
        /// Идентификатор выбранного варианта схемы ДСЕ
        /// </summary>
        public DSEGroupParameter DSEGroupId => (DSEGroupParameter)this[FieldKeys.DSEGroupId];

        #endregion

        #region Связи

        /// <summary>
        /// Комплект материалов
        /// </summary>
        public ReferenceObject SetOfMaterials
        {
            // Reads the object attached under the SetOfMaterials relation. The setter hands the
            // new value to SetLinkedObject under the same key.
            get => GetObject(RelationKeys.SetOfMaterials);
            set => SetLinkedObject(RelationKeys.SetOfMaterials, value);
        }

        /// <summary>
        /// Комплект приспособлений, инструментов и расходных материалов
        /// </summary>
        public ReferenceObject KitAccessories
        {
            // Same get/set pattern as SetOfMaterials, keyed by the KitAccessories relation Guid.
            get => GetObject(RelationKeys.KitAccessories);
            set => SetLinkedObject(RelationKeys.KitAccessories, value);
        }
        #endregion

        #region Связи ToOne
        /// <summary>
        /// Типовая операция техпроцесса
        /// </summary>
        public SelroLia.Technology.References.TypicalTechnologyOperation TechnologyOperation
        {
            // A direct cast: a null master stays null, while a master of any other type throws
            // InvalidCastException. OnDelete relies on this returning the operation.
            get => (SelroLia.Technology.References.TypicalTechnologyOperation)MasterObject;
        }
        #endregion

        /// <summary>
        /// Cleans up before the base delete runs. In each step of the owning operation, it deletes
        /// every TechnologicalStepVariableData whose DSEGroupId Guid equals this record's
        /// DSEGroupId Guid. For example, if this record holds group G, a step's entries for G are
        /// deleted and entries for any other group are kept.
        /// </summary>
        protected override void OnDelete()
        {
            // The step collection is loaded before the loop below walks it.
            TechnologyOperation.TPSteps.Objects.Load();

            // OfType skips any entry in TPSteps that is not a TypicalTechologyStep.
            foreach (SelroLia.Technology.References.TypicalTechologyStep step in TechnologyOperation.TPSteps.Objects.OfType<SelroLia.Technology.References.TypicalTechologyStep>())
            {
                // Matches are collected first and deleted afterwards, so no deletion runs while
                // step.VariableData is still being enumerated.
                List<TechnologicalStepVariableData> changeList = new List<TechnologicalStepVariableData>();
                foreach (TechnologicalStepVariableData variableData in step.VariableData)
                    if (variableData.DSEGroupId.GetGuid() == DSEGroupId.GetGuid())
                        changeList.Add(variableData);
                // A step with no matching entries is never opened for changes.
                if (changeList.Count > 0)
                {
                    // The deletions are bracketed by BeginChanges(true) and EndChanges on the
                    // owning step.
                    step.BeginChanges(true);
                    changeList.ForEach(varData => { varData.Delete(); return; });
                    step.EndChanges();
                }
            }
            // The base delete runs only after all the matching step entries have been removed.
            base.OnDelete();
        }

        /// <summary>
        /// Swaps in the nested Parameters collection, so that its CreateParameter override decides
        /// the parameter types.
        /// </summary>
        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters(this);
        }

        #region Ключи
        /// <summary>
        /// Guids used by the indexer lookups in the parameter properties above. The DSEGroupId key
        /// here differs from the one in TechnologicalStepVariableData, so matching between the two
        /// is done by value.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("41b31d27-18be-4c13-9307-3bfde66f4fbe");
            /// <summary>
            /// Штучное время
            /// </summary>
            public static readonly Guid Tsht = new Guid("f4113f8c-11e5-47b5-a346-4f52c40c20e8");
            /// <summary>
            /// Подготовительно-заключительное время
            /// </summary>
            public static readonly Guid Tpz = new Guid("f8fdcdf6-095b-4d79-b6d5-306ed1d542cb");
            /// <summary>
            /// Идентификатор выбранного варианта схемы ДСЕ
            /// </summary>
            public static readonly Guid DSEGroupId = new Guid("dfe49067-8678-4b15-8da9-8ef3747062d4");
        }

        /// <summary>
        /// Relation Guids passed to GetObject and SetLinkedObject by the link properties.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Комплект материалов
            /// </summary>
            public static readonly Guid SetOfMaterials = new Guid("72de3076-2c9c-4547-8e31-e641ddcff6bb");
            /// <summary>
            /// Комплект приспособлений, инструментов и расходных материалов
            /// </summary>
            public static readonly Guid KitAccessories = new Guid("1929ed30-717f-46cb-ba29-8251da262470");
        }

        #endregion

        #region Параметры объекта
        /// <summary>
        /// Параметры объекта "Операция переменных данных техпроцесса"
        /// </summary>
        private class Parameters : ReferenceObjectParameters
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            public Parameters(TechnologicalOperationVariableData owner) : base(owner) { }

            /// <summary>
            /// Создание параметра
            /// </summary>
            protected override Parameter CreateParameter(ParameterInfo info)
            {
                // Only the DSE group field gets the special type. All other fields come from the
                // base factory, so the other property casts depend on the types the base returns.
                if (info.Guid == FieldKeys.DSEGroupId)
                    return new DSEGroupParameter(this, info);
                return base.CreateParameter(info);
            }
        }
        #endregion
    }
}
