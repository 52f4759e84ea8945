/*
 * BaseObject holds the stored fields of a ReferenceObject: its ObjectInfo and, when the reference
 * supports revisions, a RevisionInfo. The owning object is reachable through SuperObject, and Id
 * and Guid are read straight from ObjectInfo. Initialize sets defaults for a new object, and
 * ToReferenceDataObject packs these fields together with the owner's parameter values, class, new
 * parent, hierarchy links and links into one ReferenceDataObject for the server. GetDataObject and
 * CheckExists, and their async forms, ask the server by parameter group id and GetServerKey(). The
 * modified flag combines this object's own flag with the owner's parameter values and links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal
{
    sealed class BaseObject : StateGuidDomainObject
    {
        /// <summary>
        /// Both arguments are required. RevisionInfo is created only when the parameter group
        /// supports revisions and stays null otherwise, which is why Fill, Update and ResetState
        /// reach it through null checks.
        /// </summary>
        public BaseObject(ReferenceObject superObject, Reference reference)
        {
            SuperObject = superObject ?? throw new ArgumentNullException(nameof(superObject));
            Reference = reference ?? throw new ArgumentNullException(nameof(reference));

            ObjectInfo = new ReferenceObjectInfo();

            if (Reference.ParameterGroup.SupportsRevisions)
                RevisionInfo = new RevisionInfo();
        }

        #region Поля объекта из базы данных

        /// <summary> Ссылка на объект, содержащий данный базовый объект </summary>
        public ReferenceObject SuperObject { get; }

        /// <summary>
        /// Id and Guid are read from ObjectInfo on every call, so assigning a new ObjectInfo
        /// changes both, and with them Equals and GetHashCode.
        /// </summary>
        public sealed override int Id
        {
            get => ObjectInfo.Id;
        }

        public sealed override Guid Guid
        {
            get => ObjectInfo.Guid;
        }

        public Reference Reference { get; }

        public bool IsTree => Reference.ParameterGroup.HasHierarchy;

        /// <summary> Родительский объект </summary>
        public ReferenceObject Parent { get; set; }

        /// <summary>
        /// Базовые поля объекта
        /// </summary>
        public ReferenceObjectInfo ObjectInfo { get; set; }

        /// <summary>
        /// This is null for references without revision support unless it is assigned later.
        /// </summary>
        public RevisionInfo RevisionInfo { get; set; }

        #endregion

        #region Методы для отслеживания модификации объекта и его вложенных объектов

        /// <summary>
        /// Означает, что объект изменялся либо имеет вложенные объекты с признаком Модифицирован
        /// </summary>
        public override bool IsModified
        {
            get
            {
                // When the own flag is clear, the owner's parameter values are checked only if
                // they are already initialized, and then the owner's links if any exist. A hit
                // sets the base flag, so later reads return true until the setter clears it.
                var result = base.IsModified;
                if (!result)
                {
                    if (SuperObject.IsParameterValuesInitialized && SuperObject.ParameterValues.IsModified ||
                        SuperObject._links?.IsModified == true)
                    {
                        base.IsModified = true;
                        result = true;
                    }
                }

                return result;
            }
            // Clearing the flag also clears the owner's parameter values flag. Setting it to true
            // changes only this object's flag, because the getter already reports nested changes.
            internal set
            {
                if (!value && SuperObject != null)
                    SuperObject.ParameterValues.IsModified = value;
                base.IsModified = value;
            }
        }

        /// <summary>
        /// Отметить объект как модифицированный, для последующего сохранения изменений на сервере
        /// </summary>
        public void SetModified()
        {
            IsModified = true;
        }

        #endregion

        /// <summary>
        /// Метод проставляет объекту default значения, которые требуются всегда.
        /// </summary>
        /// <param name="parentObject"> Родительский объект </param>
        public void Initialize(ReferenceObject parentObject, ClassObject classObject)
        {
            // Class is assigned before the stage and revision steps because both read
            // SuperObject.Class. If classObject is null, a class already on the owner is still
            // used.
            IsAdded = true;

            /* При создании нового объекта нам требуется указать родительский объект */
            Parent = parentObject ?? Reference.Root;

            ObjectInfo.Guid = Guid.NewGuid();

            if (Reference.ParameterGroup.SupportsClasses && classObject != null)
            {
                SuperObject.Class = classObject;
            }

            //Проставляем в объект стадию по умолчанию, определённую в классе
            if (Reference.ParameterGroup.SupportsStages)
            {
                if (SuperObject.Class?.DefaultStage != null)
                {
                    ObjectInfo.StageId = SuperObject.Class.DefaultStage.Id;
                }
            }

            //Если редакция не указана из класса добавляяемого объекта, необходимо использовать 
            //первую редакцию сконфигурированную в параметрах
            if (SuperObject.Class != null && Reference.ParameterGroup.SupportsRevisions)
                RevisionInfo.RevisionName = SuperObject.Class.FirstRevisionName;

            // The current connection's client view supplies the user, who becomes author, editor
            // and owner. The chained assignment gives the three timestamps one identical
            // DateTime.Now value, while StartDate holds only today's date.
            ObjectInfo.ClientViewId = Reference.Connection.ClientView.Id;
            int userId = Reference.Connection.ClientView.UserId;
            ObjectInfo.AuthorId = userId;
            ObjectInfo.EditorId = userId;
            ObjectInfo.OwnerId = userId;
            ObjectInfo.EditDate = ObjectInfo.StageEditDate = ObjectInfo.CreationDate = DateTime.Now;
            ObjectInfo.StartDate = DateTime.Today;

            ObjectInfo.Prototype = Reference.PrototypeMode;
            // A new object inherits the private folder owner of its parent, which is the reference
            // root when no parent was passed.
            ObjectInfo.PrivateFolderOwnerId = Parent._baseObject.ObjectInfo.PrivateFolderOwnerId;

            // The design context is set only for references that are not complex hierarchies and
            // that support design contexts. It falls back to 0 when there are no configuration
            // settings or no active context.
            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex && Reference.ParameterGroup.SupportsDesignContexts)
                ObjectInfo.DesignContextId = Reference.ConfigurationSettings?.ActiveDesignContext?.Id ?? 0;

            // Parameter values are initialized last, after the class, stage, revision and base
            // fields are in place.
            SuperObject.InitializeParameterValues();
        }

        internal ReferenceDataObject GetDataObject()
        {
            var referenceId = Reference.ParameterGroup.Id;
            // The request starts from the reference's load settings. It then drops parameter
            // groups, parameters and links, and turns off child counting. The async variant below
            // repeats these steps, so the two must be changed together.
            var dataLoadSettings = Reference.LoadSettings.ToServerSettings(true);

            dataLoadSettings.LoadParameters.Groups.Clear();
            dataLoadSettings.LoadParameters.Parameters.Clear();

            dataLoadSettings.Links = null;
            dataLoadSettings.LoadChildrenCount = false;

            return Reference.Connection.Server.GetReferenceDataObject(referenceId, GetServerKey(), dataLoadSettings, false);
        }

        internal ValueTask<ReferenceDataObject> GetDataObjectAsync(CancellationToken token = default)
        {
            var referenceId = Reference.ParameterGroup.Id;
            var dataLoadSettings = Reference.LoadSettings.ToServerSettings(true);

            dataLoadSettings.LoadParameters.Groups.Clear();
            dataLoadSettings.LoadParameters.Parameters.Clear();

            dataLoadSettings.Links = null;
            dataLoadSettings.LoadChildrenCount = false;

            return Reference.Connection.Server.GetReferenceDataObjectAsync(referenceId, GetServerKey(), dataLoadSettings, false, token);
        }

        internal bool CheckExists()
        {
            var referenceId            = Reference.ParameterGroup.Id;
            // The key from GetServerKey is sent together with the object's prototype flag.
            var isPrototype            = ObjectInfo.Prototype;

            return Reference.Connection.Server.CheckExistsReferenceDataObject(referenceId, GetServerKey(), isPrototype);
        }

        internal ValueTask<bool> CheckExistsAsync(CancellationToken token = default)
        {
            var referenceId = Reference.ParameterGroup.Id;
            var isPrototype = ObjectInfo.Prototype;

            return Reference.Connection.Server.CheckExistsReferenceDataObjectAsync(referenceId, GetServerKey(), isPrototype, token);
        }

        public ReferenceDataObject ToReferenceDataObject()
        {
            var groupData     = Reference.ParameterGroup;
            var referenceData = new ReferenceDataObject();
            // Base and revision fields are written first, and then the parameter values. ParentId
            // is overwritten only when a new parent has been set. GroupId takes Reference.Id,
            // while the server queries above use ParameterGroup.Id.
            Fill(referenceData);

            ((ReferenceObjectParameters)SuperObject.ParameterValues).FillServerDataObject(referenceData);

            if (SuperObject.Class != null)
                referenceData.ClassId = SuperObject.Class.GetServerId();

            if (SuperObject.NewParent != null)
                referenceData.ParentId = SuperObject.NewParent._baseObject.Id;

            referenceData.GroupId = Reference.Id;

            if (groupData.HierarchyType == ReferenceHierarchyType.Complex)
            {
                var links = new List<HierarchyLinkData>();
                foreach (var link in SuperObject.ChangedHierarchyLinks)
                {
                    // For each changed hierarchy link, the cached ServerData is used when present,
                    // otherwise the link is converted.
                    var hierarchyLink = link.ServerData ?? link.ToServerLink();

                    links.Add(hierarchyLink);
                }

                referenceData.ComplexHierarchyLinks = links;
            }
            // For example, with Reorder false, ordering supported, a prototype present and
            // DesignContextId 3, the result is true. With DesignContextId 0 and the object not
            // deleted in a design context, it is false.
            referenceData.Reorder = ObjectInfo.Reorder || (groupData.SupportsOrder && ((SuperObject.Prototype != null && ObjectInfo.DesignContextId > 0) || ObjectInfo.DeletedInDesignContext));
            SuperObject._links?.FillReferenceDataObject(referenceData);
            return referenceData;
        }

        /// <summary>
        /// Returns the object's class when one is set, otherwise the reference's parameter group.
        /// </summary>
        public ParameterGroupManager GroupManager => SuperObject?.Class ?? (ParameterGroupManager)Reference.ParameterGroup;

        internal override void ResetState()
        {
            // The revision change flags and the old logical object guid are cleared first. The
            // owner's state is reset next, and this object's base state last.
            if (RevisionInfo != null)
            {
                RevisionInfo.IsModifiedRevisionName    = false;
                RevisionInfo.IsModifiedLogicalObjectGuid = false;
                RevisionInfo.OldLogicalObjectGuid        = Guid.Empty;
                RevisionInfo.IsLastRevision            = false;
            }

            SuperObject.ResetState();
            base.ResetState();
        }

        internal void Fill(ReferenceDataObject data)
        {
            // Revision data is copied only when the reference supports revisions. In Update,
            // updateChildren goes to ObjectInfo alone.
            ObjectInfo.Fill(data);
            RevisionInfo?.Fill(data);
        }

        internal void Update(ReferenceDataObject data, bool updateChildren = false)
        {
            ObjectInfo.Update(data, updateChildren);
            RevisionInfo?.Update(data);
        }

        /// <summary> Serves as a hash function for the BaseObject. </summary>
        /// <remarks>
        /// Используется при добавлении объекта в коллекцию, которые интерпретируют равенство именно как хэш-код, а не равенство ссылок.
        /// </remarks>
        /// <returns> 
        /// A hash code for the current BaseObject.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses Guid, the same value Equals compares, so it stays the same when the
            // server assigns the Id on save.
            return Guid.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object. </summary>
        /// <param name="obj"><see cref="object" /> to compare to the current  object. </param>
        /// <returns>
        /// true if the specified <see cref="object" /> is equal to the current  object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Two BaseObjects are equal when their Guids match, whatever reference they belong to.
            // Null and other types give false.
            return obj is BaseObject baseObject && Guid == baseObject.Guid;
        }

        public override string ToString()
        {
            if (Reference != null)
            {
                // A new object shows the new-object text, followed by its class name when it has a
                // class.
                if (IsAdded)
                {
                    var text = Strings.Texts.NewObject;
                    if (SuperObject.Class == null)
                        return text;
                    return $"{text} {SuperObject.Class.Name}";
                }

                var visibleParameter = Reference.ParameterGroup.DefaultVisibleParameter;
                if (visibleParameter != null)
                {
                    // A value-list parameter shows the list name for the stored value. When no
                    // parameter value is found, the text falls through to the numbered form with
                    // Id.
                    var value = SuperObject.ParameterValues.GetParameter(visibleParameter.Id);
                    if (value != null)
                        if (visibleParameter.ValueList != null)
                            return visibleParameter.ValueList.GetName(value.Value);
                        else
                            return value.ToString();
                }

                return string.Format(Strings.Texts.ObjectNumber, Id);
            }
            return base.ToString();
        }

        internal string ToString(ObjectSerializationMode mode)
        {
            switch (mode)
            {
                case ObjectSerializationMode.Id:
                    return Id.ToString();
                case ObjectSerializationMode.Guid:
                    return Guid.ToString();
                default:
                    // The default mode validates the default visible parameter before indexing the
                    // owner by it, so a reference without a usable default parameter fails here
                    // rather than in the indexer.
                    Reference.ParameterGroup.ValidateDefaultParameter();
                    return SuperObject[Reference.ParameterGroup.DefaultVisibleParameter].ToString();
            }
        }
    }
}
