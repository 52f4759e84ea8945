/*
 * Defines the reference that stores CAD work sessions and builds new sessions from existing
 * reference objects. Object creation is split by class: session classes get a
 * WorkSessionReferenceObject, and other classes of this reference get a plain element object.
 * CreateWorkSessionAsync names the session, fills it with the source objects, sets the data model,
 * context and open parameters, and saves it. Only after the save does it copy configuration
 * settings from the source object's reference, and only when both parameter groups support them.
 * The nested Factory gives the framework a way to build the reference and its class tree from a
 * master parameter group.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.DataModels;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.CadWorkSessions
{
    public class CadWorkSessionsReference : SpecialReference<WorkSessionElementReferenceObject>
    {
        /// <summary>
        /// Fixed reference identifier that the public constructor passes to the base to bind this
        /// class to its reference on the server.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("515AE977-670C-4178-B41E-CE6BFC30B5E1");

        public CadWorkSessionsReference(ServerConnection connection) 
            : base(connection, ReferenceId)
        {
        }

        /// <summary>
        /// Used only by the nested Factory, which already holds the master parameter group.
        /// </summary>
        private CadWorkSessionsReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new CadWorkSessionsTypes Classes => (CadWorkSessionsTypes)base.Classes;

        /// <summary>
        /// Returns null for a class outside this reference's class tree. Classes marked as a work
        /// session get the session object type, and every other class of the tree gets the element
        /// type.
        /// </summary>
        protected override WorkSessionElementReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is CadWorkSessionsType classType))
                return null;

            if (classType.IsWorkSessionReferenceObject)
                return new WorkSessionReferenceObject(this);
            return new WorkSessionElementReferenceObject(this);
        }

        /// <summary>
        /// Добавляет к создаваемым объектам нужные элементы сеанса работ, добавляет объекты в список и копирует настройки конфигурации в объект
        /// Создает новый сеанс работ на основании указанного объекта.
        /// </summary>
        public ValueTask<WorkSessionReferenceObject> CreateWorkSessionAsync(
            ReferenceObject referenceObject,
            DataModelObject dataModelObject,
            DesignContextObject designContextObject,
            WorkSessionOpenParameters sessionOpenParameters,
            CancellationToken token)
        {
            // An empty list satisfies the other overload's null check, so only the given object
            // goes into the session.
            return CreateWorkSessionAsync(referenceObject, new List<ReferenceObject>(), dataModelObject, designContextObject, sessionOpenParameters, token);
        }

        /// <summary>
        /// Добавляет к создаваемым объектам нужные элементы сеанса работ, добавляет объекты в список и копирует настройки конфигурации в объект
        /// Создает новый сеанс работ на основании указанных объектов.
        /// </summary>
        public async ValueTask<WorkSessionReferenceObject> CreateWorkSessionAsync(
            ReferenceObject referenceObject,
            ICollection<ReferenceObject> additionalReferenceObjects,
            DataModelObject dataModelObject,
            DesignContextObject designContextObject,
            WorkSessionOpenParameters sessionOpenParameters,
            CancellationToken token)
        {
            // Only the extra list is checked here. A null referenceObject would fail later, when
            // the name is built.
            if (additionalReferenceObjects is null)
                throw new ArgumentNullException(nameof(additionalReferenceObjects));

            var name = CreateWorkSessionName(referenceObject);
            // Capacity is the main object plus the extras. The main object is always first, so it
            // is added to the session before the others.
            var objectsToParse = new List<ReferenceObject>(1 + additionalReferenceObjects.Count) { referenceObject };
            objectsToParse.AddRange(additionalReferenceObjects);
            var newWorkSession = CreateWorkSessionObject(objectsToParse, dataModelObject, name);
            newWorkSession.Context = designContextObject;
            newWorkSession.SetSessionOpenParameters(sessionOpenParameters);
            
            // The session is saved before the settings below are touched. If this call fails or is
            // cancelled, nothing is copied.
            await newWorkSession.EndChangesAsync(token).ConfigureAwait(false);

            var baseReference = referenceObject.Reference;
            // Both the source reference and this reference must support configuration settings.
            // Otherwise the new session's reference keeps whatever settings it already had.
            if (baseReference.ParameterGroup.SupportsConfigurationSettings && ParameterGroup.SupportsConfigurationSettings)
            {
                var baseConfigurationSettings = baseReference.ConfigurationSettings;
                // A new ConfigurationSettings is built from the source ones, so the session's
                // reference does not share the source's settings instance.
                newWorkSession.Reference.ConfigurationSettings = new ConfigurationSettings(baseConfigurationSettings);
            }

            return newWorkSession;
        }

        /// <summary>
        /// Creates an unsaved object of the work-session class and sets its name and data model. It
        /// then adds each given object in the order of the collection. The caller must call
        /// EndChangesAsync to save it.
        /// </summary>
        private WorkSessionReferenceObject CreateWorkSessionObject(ICollection<ReferenceObject> referenceObjects, DataModelObject dataModelObject, string name)
        {
            var result = (WorkSessionReferenceObject)CreateReferenceObject(Classes.WorkSessionReferenceObject);
            result.Name.Value = name;
            result.DataModel = dataModelObject;

            foreach (ReferenceObject referenceObject in referenceObjects)
            {
                result.AddReferenceObject(referenceObject);
            }

            return result;
        }

        /// <summary>
        /// The name is the object's text form, a dash, and the current user's name. For example, an
        /// object shown as "Shaft" and user "ivanov" give "Shaft — ivanov".
        /// </summary>
        public static string CreateWorkSessionName(ReferenceObject referenceObject)
        {
            return $"{referenceObject} — {referenceObject.Reference.Connection.ClientView.UserName}";
        }

        /// <summary>
        /// Factory with an internal constructor, so only this assembly can create it. It builds the
        /// reference and its class tree from the same master parameter group.
        /// </summary>
        public class Factory : SpecialReferenceFactory<CadWorkSessionsReference, CadWorkSessionsTypes>
        {
            internal Factory()
            {
            }

            public override CadWorkSessionsReference CreateReference(ParameterGroup masterGroup)
            {
                return new CadWorkSessionsReference(masterGroup);
            }

            public override CadWorkSessionsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new CadWorkSessionsTypes(masterGroup);
            }
        }
    }
}
