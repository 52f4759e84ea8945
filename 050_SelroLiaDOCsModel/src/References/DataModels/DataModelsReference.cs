/*
 * Data models reference, whose entries are either data model roots or items that point at a
 * reference or a relation. It searches for items bound to a given reference Guid and builds a
 * filter for default data models tied to one. The sync and async loaders share that filter
 * builder. Loaded class objects are mapped to the two entry types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.DataModels

{
    public class DataModelsReference : SpecialReference<DataModelReferenceObject>
    {
        /// <summary>
        /// Guid of the relation whose parameter list holds the Reference field used by the item
        /// search.
        /// </summary>
        private static readonly Guid _objectParametersGuid = new Guid("793aba9c-2479-464f-b153-64f88362ce7d");
        /// <summary>
        /// Fixed to the system parameter group for data models.
        /// </summary>
        public static readonly Guid ReferenceId = SystemParameterGroups.DataModels;

        public class Factory : SpecialReferenceFactory<DataModelsReference, DataModelTypes>
        {
            internal Factory() { }

            public override DataModelsReference CreateReference(ParameterGroup masterGroup)
            {
                return new DataModelsReference(masterGroup);
            }

            public override DataModelTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new DataModelTypes(masterGroup);
            }
        }

        /// <summary>
        /// Adds two terms to the filter: the item's Reference field equals the given Guid, and the
        /// class equals the Reference class.
        /// </summary>
        public async Task<List<DataModelItemReferenceObject>> FindReferenceDataModelsAsync(
            Guid reference, CancellationToken token = default)
        {
            // The ?. leaves this null when the relation is not present in the parameter group.
            ParameterInfo referenceGuidParameter = ParameterGroup.FindRelation(_objectParametersGuid)
                ?.Parameters.Find(DataModelReferenceObject.FieldKeys.Reference);

            using (Filter filter = new Filter(ParameterGroup))
            {
                using (ReferenceObjectTerm referenceObjectTerm = new ReferenceObjectTerm(filter.Terms))
                {
                    referenceObjectTerm.Path.AddParameter(referenceGuidParameter);
                    referenceObjectTerm.Operator = ComparisonOperator.Equal;
                    referenceObjectTerm.Value = reference;

                    using (ReferenceObjectTerm termClass = new ReferenceObjectTerm(filter.Terms))
                    {
                        termClass.Path.AddParameter(ParameterGroup[SystemParameterType.Class]);
                        termClass.Operator = ComparisonOperator.Equal;
                        termClass.Value = Classes.Reference;

                        // The await sits inside the using blocks, so the terms and filter are
                        // disposed only after the search finishes. ConfigureAwait(false) resumes
                        // without the captured context, and OfType drops entries that are not
                        // items.
                        return (await FindAsync(filter, token: token)
                            .ConfigureAwait(continueOnCapturedContext: false)).OfType<DataModelItemReferenceObject>().ToList();
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a new filter and hands it to the synchronous loader; the async overload does the
        /// same with CreateLoaderAsync and the token.
        /// </summary>
        public ReferenceObjectCollection GetDefaultReferenceDataModelsCollection(Guid reference)
        {
            return CreateLoader(GetDefaultReferenceDataModelsFilter(reference), null);
        }

        public ValueTask<ReferenceObjectCollection> GetDefaultReferenceDataModelsCollectionAsync(
            Guid reference, CancellationToken token = default)
        {
            return CreateLoaderAsync(GetDefaultReferenceDataModelsFilter(reference), null, token: token);
        }

        /// <summary>
        /// Terms: class equals DataModel, IsDefault equals true, and a child object's Reference
        /// field equals the given Guid, so a data model entry is matched through its child objects.
        /// </summary>
        private Filter GetDefaultReferenceDataModelsFilter(Guid reference)
        {
            Filter filter = new Filter(ParameterGroup);

            // Фильтр по классу элемента справочника "Модели данных"
            ParameterInfo classParameter = ParameterGroup[SystemParameterType.Class];
            filter.Terms.AddTerm(classParameter, ComparisonOperator.Equal, Classes.DataModel);
            // Фильтр по значению признака "Модель по умолчанию"
            ParameterInfo defaultParameter = ParameterGroup[DataModelReferenceObject.FieldKeys.IsDefault];
            filter.Terms.AddTerm(defaultParameter, ComparisonOperator.Equal, true);

            // The Reference parameter is looked up among one-to-one parameters and reached through
            // a child-objects path rather than directly on the root.
            GuidDomainObjectCollection<ParameterInfo> parameters = ParameterGroup.OneToOneParameters;
            // Путь к признаку "Загружать CAD-документ по умолчанию"
            ParameterInfo loadToCadParameter = parameters.Find(DataModelReferenceObject.FieldKeys.LoadToCAD);
            ReferencePath loadToCadParameterPath = new ReferencePath(ParameterGroup);
            loadToCadParameterPath.AddChildObjects();
            loadToCadParameterPath.AddParameter(loadToCadParameter);
            // Фильтр по значению гуида документа/папки
            ParameterInfo referenceParameter = parameters.Find(DataModelReferenceObject.FieldKeys.Reference);
            ReferencePath referenceParameterPath = new ReferencePath(ParameterGroup);
            referenceParameterPath.AddChildObjects();
            referenceParameterPath.AddParameter(referenceParameter);
            filter.Terms.AddTerm(referenceParameterPath, ComparisonOperator.Equal, reference);

            return filter;
        }

        public DataModelsReference(ServerConnection connection) : base(connection, ReferenceId) { }
        private DataModelsReference(ParameterGroup masterGroup) : base(masterGroup) { }

        public new DataModelTypes Classes
        {
            get
            {
                return (DataModelTypes)base.Classes;
            }
        }

        /// <summary>
        /// DataModel descendants become DataModelObject, any other DataModelsType becomes
        /// DataModelItemReferenceObject, and other classes give null.
        /// </summary>
        protected override DataModelReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            DataModelsType dataModelType = classObject as DataModelsType;

            if (dataModelType == null)
                return null;

            if (dataModelType.IsDataModel)
                return new DataModelObject(this);
            else return new DataModelItemReferenceObject(this);
        }
    }
}
