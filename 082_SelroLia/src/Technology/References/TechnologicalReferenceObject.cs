/*
 * Serves as the abstract base for every object of the technological process reference, giving
 * typed access to its name and class and exposing it through IReferenceObject. The interface
 * members delegate to adapter objects wrapping this object, its class or its parameters, and
 * AfterCreateRevision places a new revision right after its source in the reference order.
 */
namespace SelroLia.Technology.References
{
    using System;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Links;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.Model.Technology.Common.Interfaces;

    /// <summary>
    /// Базовый класс для справочника Технологических процессов и Заготовок
    /// </summary>
    public abstract class TechnologicalReferenceObject : SpecialReferenceObject<TechnologicalProcessReference>,
        ITechnologicalObject, IReferenceObject
    {
        /// <summary>
        /// Создает экземпляр класса TechnologicalReferenceObject.
        /// </summary>
        /// <param name="reference">Справочник "Технологические процессы и Заготовки"</param>
        public TechnologicalReferenceObject(TechnologicalProcessReference reference)
            : base(reference)
        {
        }

        #region Реализация IReferenceObject
        IReferenceObject IReferenceObject.Parent { get; }

        /// <summary>
        /// A new adapter is built on every read, so two reads never return the same instance.
        /// </summary>
        IClassObject IReferenceObject.Class => new SelroLia.Model.Technology.Common.Adapters.ClassObjectAdapter(Class);

        /// <summary>
        /// Returns the Name parameter through StringParameter's conversion to string.
        /// </summary>
        string IReferenceObject.Name => Name;

        // Links and parents are set and read as the reference object adapter does it.
        void IReferenceObject.AddObject(IReferenceObject referenceObject, Guid relationGuid) => CreateAdapter().AddObject(referenceObject, relationGuid);

        /// <summary>
        /// Each call creates a fresh ReferenceObjectAdapter over this object, so nothing is kept
        /// between calls on this path.
        /// </summary>
        void IReferenceObject.SetObject(IParameterGroup pg, IReferenceObject referenceObject) => CreateAdapter().SetObject(pg, referenceObject);

        IReferenceObject IReferenceObject.GetObject(IParameterGroup pg) => CreateAdapter().GetObject(pg);

        System.Collections.Generic.IEnumerable<IReferenceObject> IReferenceObject.GetObjects(IParameterGroup pg) => CreateAdapter().GetObjects(pg);

        void IReferenceObject.SetParent(IReferenceObject parent) => CreateAdapter().SetParent(parent);

        private SelroLia.Model.Technology.Common.Adapters.ReferenceObjectAdapter CreateAdapter() => new SelroLia.Model.Technology.Common.Adapters.ReferenceObjectAdapter(this);

        #endregion Реализация IReferenceObject

        /// <summary>
        /// Wraps the underlying parameter for the given key in a new ParameterAdapter on each
        /// access.
        /// </summary>
        IParameter IReferenceObject.this[Guid parameterGuid] => new SelroLia.Model.Technology.Common.Adapters.ParameterAdapter(this[parameterGuid]);

        public abstract void Accept(ITechnologicalObjectsVisitor visitor);

        /// <summary>
        /// Hands back this object itself as the core ReferenceObject.
        /// </summary>
        ReferenceObject IReferenceObject.GetCoreObject()
        {
            return this;
        }

        public static class TechnologicalReferenceObjectParameters
        {
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("F97E40EA-3C79-4013-B1EA-383A2F09454D");
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the stored value is not a
        /// StringParameter.
        /// </summary>
        public StringParameter Name => (StringParameter)this.ParameterValues[TechnologicalReferenceObjectParameters.Name];

        /// <summary>
        /// Hides the base Class; yields null when the class is not a TechnologicalProcessType.
        /// </summary>
        public TechnologicalProcessType Class => base.Class as TechnologicalProcessType;

        protected override void AfterCreateRevision(ReferenceObject revision)
        {
            base.AfterCreateRevision(revision);
            // Objects without an order value leave the revision's position unchanged here.
            if(!SystemFields.Order.HasValue)
            {
                return;
            }

            int n = SystemFields.Order.Value;

            // Places the revision one slot after this object: an object at order 3 puts its
            // revision at order 4.
            revision.Reference.SetObjectsOrder(revision, n + 1);
        }
    }
}
