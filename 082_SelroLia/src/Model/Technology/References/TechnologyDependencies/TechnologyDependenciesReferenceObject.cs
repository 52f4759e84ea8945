/*
 * One dependency record between two technology objects. It stores a name, a dependency type held
 * as an integer, a delay as a double, and links to the delay unit and to the from and to objects.
 * Create reads these values and builds a Dependency, wrapping each linked object in an adapter
 * from DependenciesAdaptersFactory. CreateAsync runs the same work on the thread pool. The record
 * acts as the ITechnologyElementDependencyFactory for its dependency.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.TechnologyDependencies;

namespace SelroLia.Model.Technology.References.TechnologyDependencies
{
    public class TechnologyDependenciesReferenceObject : SpecialReferenceObject<TechnologyDependenciesReference>, ITechnologyElementDependencyFactory
    {
        internal TechnologyDependenciesReferenceObject(TechnologyDependenciesReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Тип объекта
        /// </summary>
        public new TechnologyDependenciesType Class => (TechnologyDependenciesType)base.Class;

        #region Параметры

        /// <summary>
        /// Имя
        /// </summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// Тип зависимости
        /// </summary>
        public Int32Parameter DependencyType => (Int32Parameter)this[FieldKeys.DependencyType];

        /// <summary>
        /// Задержка между операциями
        /// </summary>
        public DoubleParameter Delay => (DoubleParameter)this[FieldKeys.Delay];

        #endregion

        #region Связи

        /// <summary>
        /// Reads the object linked under the DelayUnits relation. Create casts it to a Unit.
        /// </summary>
        public ReferenceObject GetDelayUnits()
        {
            return GetObject(RelationKeys.DelayUnits);
        }

        /// <summary>
        /// Replaces the delay unit link through SetLinkedObject.
        /// </summary>
        public void SetDelayUnits(ReferenceObject value)
        {
            SetLinkedObject(RelationKeys.DelayUnits, value);
        }

        /// <summary>
        /// Source object of the dependency. It may be null, and Create then passes a null adapter.
        /// </summary>
        public ReferenceObject GetFromTechnologyObject()
        {
            return GetObject(RelationKeys.FromTechnologyObject);
        }

        public void SetFromTechnologyObject(ReferenceObject value)
        {
            SetLinkedObject(RelationKeys.FromTechnologyObject, value);
        }

        /// <summary>
        /// Target object of the dependency. Null is handled the same way as the source.
        /// </summary>
        public ReferenceObject GetToTechnologyObject()
        {
            return GetObject(RelationKeys.ToTechnologyObject);
        }

        public void SetToTechnologyObject(ReferenceObject value)
        {
            SetLinkedObject(RelationKeys.ToTechnologyObject, value);
        }

        #endregion

        #region Ключи

        /// <summary>
        /// Guids for the indexer lookups behind Name, DependencyType and Delay.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Имя
            /// </summary>
            public static readonly Guid Name = new Guid("d6ff1224-a2ae-4b79-9862-f8f3cf6a83e8");

            /// <summary>
            /// Тип зависимости
            /// </summary>
            public static readonly Guid DependencyType = new Guid("a87acbbd-3b39-4aab-99d0-c47d72601b98");

            /// <summary>
            /// Задержка между операциями
            /// </summary>
            public static readonly Guid Delay = new Guid("137b7786-fcb2-4232-b63f-40db95c1f99a");

        }

        /// <summary>
        /// Relation Guids used by the get/set link methods.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Единица измерения
            /// </summary>
            public static readonly Guid DelayUnits = new Guid("8cdcfd18-0c3f-487a-be63-6fc423c044db");

            /// <summary>
            /// Вершина отношения
            /// </summary>
            public static readonly Guid FromTechnologyObject = new Guid("8d85c3c3-bfd0-4643-9c04-d37b402b694f");

            /// <summary>
            /// Конец отношения
            /// </summary>
            public static readonly Guid ToTechnologyObject = new Guid("690a1d07-79ca-4372-aa88-813a7ee50ac7");
        }

        #endregion

        /// <summary>
        /// Task.Run runs Create on a thread-pool thread. Any exception it throws surfaces through
        /// the returned task.
        /// </summary>
        public Task<SelroLia.Model.Technology.TechnologyDependencies.ITechnologyElementDependency> CreateAsync()
        {
            return Task.Run<SelroLia.Model.Technology.TechnologyDependencies.ITechnologyElementDependency>(Create);
        }

        public SelroLia.Model.Technology.TechnologyDependencies.ITechnologyElementDependency Create()
        {
            double delay = Delay.GetDouble();
            // A direct cast: a missing link stays null, but a linked object that is not a Unit
            // throws InvalidCastException.
            SelroLia.DOCs.Model.References.Units.Unit delayUnits = (SelroLia.DOCs.Model.References.Units.Unit)GetDelayUnits();
            ReferenceObject toTechnologyObject = GetToTechnologyObject();
            ReferenceObject fromTechnologyObject = GetFromTechnologyObject();
            // The adapter factory is called only for a non-null link. Otherwise a null adapter is
            // passed on.
            SelroLia.Model.Technology.TechnologyDependencies.Interfaces.ISupportDependencies fromAdapter = fromTechnologyObject == null ?
                null : DependenciesAdaptersFactory.CreateAdapter(fromTechnologyObject);
            SelroLia.Model.Technology.TechnologyDependencies.Interfaces.ISupportDependencies toAdapter = toTechnologyObject == null ?
                null : DependenciesAdaptersFactory.CreateAdapter(toTechnologyObject);
            // The integer is cast without a range check, so an unlisted value becomes an undefined
            // DependencyType. GetLocalizedStringForDependencyType would then throw on it.
            SelroLia.Model.Technology.TechnologyDependencies.DependencyType dependencyType = (SelroLia.Model.Technology.TechnologyDependencies.DependencyType)DependencyType.GetInt32();
            // Passes this record, its Id and Guid, and the values read above into the new
            // Dependency.
            return new Dependency(this, Id, Guid, dependencyType, fromAdapter, toAdapter, delay, delayUnits);
        }
    }
}
