/*
 * Holds the parameter values of a complex hierarchy link and its system fields. Ordinary
 * parameters are described by the reference's hierarchy group and loaded from the server, singly
 * or in batches, keyed by the master group id, the link id and the parameter id. System parameters
 * are refused by every loader and are read from the link's SystemFields instead.
 * FillServerDataObject copies loaded, writable parameters into the data sent to the server. The
 * system-field class reads most values straight from the link, caches author, editor and structure
 * type lookups, and lets only supported feature fields change, flagging IsModified on each real
 * change.
 */
namespace SelroLia.DOCs.Model.Parameters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using References;
    using References.Revisions;
    using References.Users;

    using Structure;

    public class ComplexHierarchyLinkParameters : ParameterCollection
    {
        /// <summary>
        /// Hierarchy group of the link's reference, captured once at construction; it supplies both
        /// the available parameter list and the server connection used for loading.
        /// </summary>
        private readonly ParameterGroup _hierarchyGroup;

        internal ComplexHierarchyLinkParameters(ComplexHierarchyLink owner)
            : base(owner)
        {
            this._hierarchyGroup = this.Link.Reference.ParameterGroup.HierarchyGroup;
        }

        public ComplexHierarchyLink Link => (ComplexHierarchyLink)this.Owner;

        #region ParameterCollection Members

        /// <summary>
        /// Change checks are delegated to the link, so the link alone decides whether its
        /// parameters may be edited.
        /// </summary>
        internal override void ValidateChanging()
        {
            this.Link.ValidateChanging();
        }

        /// <summary>
        /// New parameters can be added only once the link itself has been added.
        /// </summary>
        internal override bool CanAddParameter => this.Link.IsAdded;

        /// <summary>
        /// A hierarchy link's parameters belong to no reference object, so null is returned.
        /// </summary>
        internal override ReferenceObject GetReferenceObject()
        {
            return null;
        }

        internal sealed override ParameterInfoCollection AvailableParameters => this._hierarchyGroup.Parameters;

        internal sealed override Parameter LoadParameter(ParameterInfo info)
        {
            // System parameter values come from GetSystemParameterValue rather than the server, so
            // asking to load one is an error.
            if (info.IsSystem)
                throw new System.InvalidOperationException("Load system parameter");

            // One server round trip per parameter; the returned data is then wrapped by
            // CreateParameter.
            var dynamicData = this._hierarchyGroup.Connection.Server.GetHierarchyLinkParameterValue(this._hierarchyGroup.MasterGroup.Id, this.Link.Id, info.Id);

            return this.CreateParameter(info, dynamicData);
        }

        internal sealed override async ValueTask<Parameter> LoadParameterAsync(ParameterInfo info, CancellationToken token) 
        {
            if (info.IsSystem)
                throw new System.InvalidOperationException("Load system parameter");

            var dynamicData = await this._hierarchyGroup.Connection.Server.GetHierarchyLinkParameterValueAsync(_hierarchyGroup.MasterGroup.Id, Link.Id, info.Id, token).ConfigureAwait(false);

            return this.CreateParameter(info, dynamicData);
        }

        internal sealed override List<Parameter> LoadParameters(ICollection<ParameterInfo> parameters)
        {
            // The whole batch is rejected if any entry is a system parameter, before any server
            // call is made.
            if (parameters.Any(x => x.IsSystem))
                throw new System.InvalidOperationException("Load system parameter");

            // All ids go in one call, and CreateParameters pairs the returned data with the
            // requested infos.
            var parameterData = this._hierarchyGroup.Connection.Server.GetHierarchyLinkParameterValues(this._hierarchyGroup.MasterGroup.Id, this.Link.Id, parameters.Select(x => x.Id).ToArray());

            return this.CreateParameters(parameters, parameterData);
        }

        internal sealed override async ValueTask<List<Parameter>> LoadParametersAsync(ICollection<ParameterInfo> parameters, CancellationToken token) 
        {
            if (parameters.Any(x => x.IsSystem))
                throw new System.InvalidOperationException("Load system parameter");

            // Same batch request as LoadParameters, awaited without capturing the caller's
            // context.
            var parameterData = await this._hierarchyGroup.Connection.Server.GetHierarchyLinkParameterValuesAsync(this._hierarchyGroup.MasterGroup.Id, this.Link.Id, parameters.Select(x => x.Id).ToArray(), token).ConfigureAwait(false);

            return this.CreateParameters(parameters, parameterData);
        }

        internal sealed override object GetSystemParameterValue(SystemParameterType type)
        {
            // Looks the value up by type in the link's system-field collection.
            return this.Link.SystemFields[type];
        }
        #endregion // SelroLia.DOCs.Model.Parameters.ParameterCollection Members

        internal void FillServerDataObject(SelroLia.DOCs.Data.HierarchyLinkData data)
        {
            // Only parameters already loaded are considered, so values never read are not sent.
            foreach (Parameter param in this.Container.GetLoaded())
            {
                if (this.CanWriteToServer(param))
                {
                    data.Parameters.Add(param.ToServerParameter());
                } // if can write to server
            } // foreach
        } // FillServerDataObject

        protected override bool CanUpdateParameter(Parameter p)
        {
            // A parameter must pass both the base check and the link's own relevance rule to be
            // updated.
            return base.CanUpdateParameter(p) && this.Link.CanUpdateRelevantParameter(p);
        } // CanUpdateParameter
    } // ComplexHierarchyLinkParameters

    public sealed class ComplexHierarchyLinkSystemFields : SystemFieldCollection
    {
        private readonly ComplexHierarchyLink _link;

        /// <summary>
        /// Cached lookups; each getter refreshes its cache when it is empty, no longer actual, or
        /// points to a different id than the link now holds.
        /// </summary>
        private User _author;
        private User _editor;
        private SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject _structureType;

        /// <summary>
        /// Set by the setters below only when a value actually changes, and cleared by Reset.
        /// </summary>
        public bool IsModified { get; internal set; }

        internal ComplexHierarchyLinkSystemFields(ComplexHierarchyLink link)
        {
            this._link = link;
        }

        #region Fields

        public int Id => this._link.Id;

        public System.Guid Guid => this._link.Guid;

        public bool IsPrimary => this._link.IsPrimary;

        public string AuthorName => this.Author?.ToString();

        public int AuthorId => this._link.AuthorId;

        public User Author
        {
            get
            {
                // Example: if the link's AuthorId changes from 5 to 7, the cached user with id 5
                // no longer matches and the user with id 7 is looked up.
                if (this._author is null || this._author.IsNotActual || this._author.Id != this._link.AuthorId)
                {
                    this._author = this._link.Reference.Connection.References.Users.Find(this._link.AuthorId) as User;

                    // A user that cannot be found resets the link's AuthorId to 0; while the cache
                    // stays null, every later read searches again.
                    if (this._author is null)
                        this._link.AuthorId = 0;
                }
                return this._author;
            }
        }

        public System.DateTime CreationDate => this._link.CreationDate;

        public string EditorName => this.Editor?.ToString();

        public int EditorId => this._link.EditorId;

        public User Editor
        {
            get
            {
                // Same refresh rule as Author, applied to the editor id.
                if (this._editor is null || this._editor.IsNotActual || this._editor.Id != this._link.EditorId)
                {
                    this._editor = this._link.Reference.Connection.References.Users.Find(this._link.EditorId) as User;

                    if (this._editor is null)
                        this._link.EditorId = 0;
                }
                return this._editor;
            }
        }

        public System.DateTime EditDate => this._link.EditDate;

        public System.Nullable<System.DateTime> StartDate
        {
            get => this._link.StartDate;
            set
            {
                // The feature check comes first, then the link's change check, then the equality
                // test, so assigning the current value still throws when the reference lacks
                // activity dates or the link cannot be changed.
                if (!this._link.Reference.ParameterGroup.SupportsActivityDates)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportActivityDates, this._link.Reference));

                this._link.ValidateChanging();

                if (StartDate == value)
                    return;

                // The new value is written to the link itself, not stored here.
                this._link.StartDate = value;
                this.IsModified = true;
            }
        }

        public System.Nullable<System.DateTime> EndDate
        {
            get => this._link.EndDate;
            set
            {
                if (!this._link.Reference.ParameterGroup.SupportsActivityDates)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportActivityDates, this._link.Reference));

                this._link.ValidateChanging();

                if (EndDate == value)
                    return;

                this._link.EndDate = value;
                this.IsModified = true;
            }
        }

        public int DesignContextId
        {
            get => this._link.DesignContextId;
            set
            {
                // DesignContextId, OriginalId and DeletedInDesignContext all require
                // design-context support and follow the same check, validate, compare and flag
                // order.
                if (!this._link.Reference.ParameterGroup.SupportsDesignContexts)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportDesignContexts, this._link.Reference));

                this._link.ValidateChanging();

                if (DesignContextId == value)
                    return;

                this._link.DesignContextId = value;
                this.IsModified = true;
            }
        }

        public int OriginalId
        {
            get => this._link.OriginalId;
            set
            {
                if (!this._link.Reference.ParameterGroup.SupportsDesignContexts)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportDesignContexts, this._link.Reference));

                this._link.ValidateChanging();

                if (OriginalId == value)
                    return;

                this._link.OriginalId = value;
                this.IsModified = true;
            }
        }

        public bool DeletedInDesignContext
        {
            get => this._link.DeletedInDesignContext;
            set
            {
                if (!this._link.Reference.ParameterGroup.SupportsDesignContexts)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportDesignContexts, this._link.Reference));

                this._link.ValidateChanging();

                if (DeletedInDesignContext == value)
                    return;

                this._link.DeletedInDesignContext = value;
                this.IsModified = true;
            }
        }

        public SelroLia.DOCs.Common.ConflictWithOriginal ConflictWithOriginal => this._link.ConflictWithOriginal;

        public bool AutoSelectRevision
        {
            get => this._link.AutoSelectRevision;
            set
            {
                // Both configuration settings and revisions must be supported; configuration
                // settings are checked first, so its message is the one raised when both are
                // missing.
                if (!this._link.Reference.ParameterGroup.SupportsConfigurationSettings)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportConfigurationSettings, this._link.Reference));

                if (!this._link.Reference.ParameterGroup.SupportsRevisions)
                    throw new System.InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportRevisionsError, this._link.Reference));

                this._link.ValidateChanging();

                if (this.AutoSelectRevision == value)
                    return;

                this._link.AutoSelectRevision = value;
                // Turning auto-selection on copies the child object's LogicalObjectGuid onto the
                // link; turning it off clears it to Guid.Empty.
                this._link.LogicalObjectGuid = value ? this._link.ChildObject.SystemFields.LogicalObjectGuid : System.Guid.Empty;

                this.IsModified = true;
            }
        }

        public int StructureTypeId => this._link.StructureTypeId;

        public SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject StructureType
        {
            get
            {
                // Without structure-type support this returns null and leaves the cache and
                // StructureTypeId untouched.
                if (!this._link.Reference.ParameterGroup.SupportsStructureTypes)
                    return null;

                if (this._structureType is null || this._structureType.IsNotActual || this._structureType.Id != this._link.StructureTypeId)
                {
                    this._structureType = this._link.Reference.Connection.References.StructureTypes.Find(this._link.StructureTypeId);

                    // An id that finds nothing is reset to 0 on the link, as with Author.
                    if (this._structureType is null)
                        this._link.StructureTypeId = 0;
                }

                return this._structureType;
            }
        }
        #endregion // Fields

        /// <summary>
        /// Registers a getter per system parameter instead of a value, so each value is read from
        /// the link at the moment it is asked for.
        /// </summary>
        protected override void FillParameterValues(System.Collections.Generic.Dictionary<SystemParameterType, System.Func<object>> parameterValues)
        {
            parameterValues.Add(SystemParameterType.HierarchyLinkId, () => this.Id);
            parameterValues.Add(SystemParameterType.Guid, () => this.Guid);
            parameterValues.Add(SystemParameterType.Author, () => this.Author);
            parameterValues.Add(SystemParameterType.CreationDate, () => this.CreationDate);
            parameterValues.Add(SystemParameterType.Editor, () => this.Editor);
            parameterValues.Add(SystemParameterType.EditDate, () => this.EditDate);
            parameterValues.Add(SystemParameterType.IsPrimary, () => this.IsPrimary);

            // Feature fields are registered under the same support flags that guard their setters;
            // a reference without design contexts, for example, gets no DesignContextId entry.
            if (this._link.Reference.ParameterGroup.SupportsDesignContexts)
            {
                parameterValues.Add(SystemParameterType.DesignContextId, () => this.DesignContextId);
                parameterValues.Add(SystemParameterType.OriginalId, () => this.OriginalId);
                parameterValues.Add(SystemParameterType.DeletedInDesignContext, () => this.DeletedInDesignContext);
                parameterValues.Add(SystemParameterType.ConflictWithOriginal, () => this.ConflictWithOriginal);
            }

            if (this._link.Reference.ParameterGroup.SupportsRevisions && this._link.Reference.ParameterGroup.SupportsConfigurationSettings)
            {
                parameterValues.Add(SystemParameterType.AutoSelectRevision, () => this.AutoSelectRevision);
                // LogicalObjectGuid is read from the link directly, as no property here exposes
                // it.
                parameterValues.Add(SystemParameterType.LogicalObjectGuid, () => this._link.LogicalObjectGuid);
            }

            if (this._link.Reference.ParameterGroup.SupportsActivityDates)
            {
                parameterValues.Add(SystemParameterType.StartDate, () => this.StartDate);
                parameterValues.Add(SystemParameterType.EndDate, () => this.EndDate);
            }

            if (this._link.Reference.ParameterGroup.SupportsStructureTypes)
            {
                parameterValues.Add(SystemParameterType.StructureTypeId, () => this.StructureTypeId);
            }
        }

        /// <summary>
        /// Clears the cached author and editor so the next read looks them up again, and clears the
        /// modified flag; the cached structure type is kept.
        /// </summary>
        internal override void Reset()
        {
            this._author = null;
            this._editor = null;

            this.IsModified = false;
        }
    } // ComplexHierarchyLinkSystemFields
}
