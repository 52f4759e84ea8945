using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    /// <summary>
    /// Объект справочника вариативных данных.
    /// </summary>
    public class TechnologicalVariableDataReferenceObject : SpecialReferenceObject<TechnologicalVariableDataReference>, IVariableDataObject
    {
        /// <summary>
        /// Ключи атрибутов объекта справочника вариативных данных.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование.
            /// </summary>
            public static readonly Guid Name = new Guid("89883427-fb9b-4ac0-8aee-d5ad38f554d1");

            /// <summary>
            /// Группа сложности.
            /// </summary>
            public static readonly Guid ComplexityGroup = new Guid("72087f27-3ee5-4d4f-b0ec-8bf704201e34");

            /// <summary>
            /// Время выполнения единицы работ.
            /// </summary>
            public static readonly Guid UnitMadeTime = new Guid("4f9cb7ee-943d-4495-84c1-723deb28a81a");

            /// <summary>
            /// Время выполнения подготовительно-заключительных работ.
            /// </summary>
            public static readonly Guid PrepareFinishTime = new Guid("c24a1067-d4a8-47ce-9608-aa4484ec0bcb");
        }

        /// <summary>
        /// Ключи связей объекта справочника вариативных данных.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Список режимов.
            /// </summary>
            public static readonly Guid StepModesList = new Guid("9b7b3579-4b2e-4b2c-9d8b-8c08a1f7622a");

            /// <summary>
            /// Изделие, к которому относятся вариативные данные.
            /// </summary>
            public static readonly Guid Product = new Guid("9732d794-5df5-4a5f-a338-4b7555c10759");

            /// <summary>
            /// Групповые операции.
            /// </summary>
            public static readonly Guid Operations = new Guid("21b4467e-9f6b-450b-a77b-001f01c83052");

            /// <summary>
            /// Материалы.
            /// </summary>
            public static readonly Guid Materials = new Guid("028df629-8f63-4442-9f34-8e8b6eb1d716");

            /// <summary>
            /// Оборудование.
            /// </summary>
            public static readonly Guid Equipment = new Guid("bdc9fc1a-4d65-422f-9506-8f7fa7c8f9e4");

            /// <summary>
            /// Детали.
            /// </summary>
            public static readonly Guid Parts = new Guid("5b265d6f-932b-4f21-9c8a-449fc784b8c4");

            /// <summary>
            /// Групповой техпроцесс.
            /// </summary>
            public static readonly Guid GroupTechProcess = new Guid("0e10539e-8761-4732-b610-b663b9a0aa21");

            /// <summary>
            /// Групповая операция.
            /// </summary>
            public static readonly Guid GroupOperation = new Guid("3047ec79-8495-4909-83bb-e7cecf8fa779");

            /// <summary>
            /// Групповой техпроцессный шаг.
            /// </summary>
            public static readonly Guid GroupTechnologicalStep = new Guid("4bb83d22-ea5b-44f8-ac03-5a87cda15ee1");

            /// <summary>
            /// Узел изделия.
            /// </summary>
            public static readonly Guid AssemblyNode = new Guid("e15ef8f0-f87b-4c1a-bef1-583d7be273ef");
        }

        /// <summary>
        /// Создать объект справочника вариативных данных.
        /// </summary>
        internal TechnologicalVariableDataReferenceObject(TechnologicalVariableDataReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Класс описывающий тип вариативных данных.
        /// </summary>
        public new TechnologicalVariableDataType Class
        {
            get
            {
                return (TechnologicalVariableDataType)base.Class;
            }
        }

        /// <summary>
        /// Атрибут (параметр) "Наименование"
        /// </summary>
        public StringParameter Name
        {
            get
            {
                return (StringParameter)this[FieldKeys.Name];
            }
        }

        /// <summary>
        /// Атрибут (параметр) "Группа сложности"
        /// </summary>
        public StringParameter ComplexityGroup
            => (StringParameter)this[FieldKeys.ComplexityGroup];

        /// <summary>
        /// Атрибут (параметр) "Время выполнения единицы работ"
        /// </summary>
        public DoubleParameter UnitMadeTime
            => (DoubleParameter)this[FieldKeys.UnitMadeTime];

        /// <summary>
        /// Атрибут (параметр) "Время выполнения подготовительно-заключительных работ"
        /// </summary>
        public DoubleParameter PrepareFinishTime
            => (DoubleParameter)this[FieldKeys.PrepareFinishTime];

        /// <summary>
        /// Изделие
        /// </summary>
        /// 
        /// <returns>Объект справочника 'Изделия'</returns>
        public ReferenceObject GetProduct()
        {
            return GetObject(RelationKeys.Product);
        }

        public virtual ISupportVariableData GetSupportVariableDataObject()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Получить объект справочника, в котором сохраняются вариативные данные
        /// </summary>
        public ReferenceObject GetCoreObject()
        {
            return this;
        }

        /// <summary>
        /// Изделие
        /// </summary>
        /// <param name="referenceObject">Объект справочника 'Изделия'</param>
        public void SetProduct(ReferenceObject referenceObject)
        {
            SetLinkedObject(RelationKeys.Product, referenceObject);
        }

        ICompositionObject IVariableDataObject.GetProduct()
        {
            var product = GetProduct();
            return product != null
                ? CompositionObjectAdapterFactory.Create(product as MaterialObject)
                : null;
        }
    }
}
