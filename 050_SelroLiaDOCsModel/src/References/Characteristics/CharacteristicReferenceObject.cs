/*
 * Represents one characteristic record. It offers typed parameter accessors keyed by fixed GUIDs,
 * links to a measure object and to a characteristic group, and a lazily created loader that asks
 * the server where this characteristic is used. Two lifecycle steps pull the group in: starting an
 * edit while the group holds an actual signature, and changing the group link, each mark the group
 * modified and put this characteristic into the group's save set. Saving asks the group to
 * validate the characteristic first. Editing and deleting require Change rights on the master
 * object and the group, and deletion is also refused while usages other than the current link
 * remain. Each reload, save, cancel or delete drops the cached loader, so the next usage query
 * goes back to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class CharacteristicReferenceObject : SpecialReferenceObject<CharacteristicReference> 
    {
        /// <summary>
        /// Field GUIDs used as indexer keys by the parameter properties below; each property casts
        /// its lookup to one parameter type, so each key has to resolve to a parameter of that
        /// type.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid ValueString = new Guid("049b9a47-d34f-4901-8df0-f9864af0e094");
            public static readonly Guid ValueYesNo = new Guid("264690bc-df73-447b-b347-5f5ac1fd9b50");
            public static readonly Guid Summary = new Guid("9fa32984-5e30-4b0d-bb93-132e5cac4bab");
            public static readonly Guid IsVariable = new Guid("317afdb7-f64a-4980-bc24-56d4b5c38028");
            public static readonly Guid LowerTolerance = new Guid("0054cde7-eefb-45f2-974a-b3c42b8b846c");
            public static readonly Guid IsPercent = new Guid("df03cea3-6d5e-45fd-9abf-1c362bf6eaf3");
            public static readonly Guid Name = new Guid("1e83dff9-9226-41dc-b061-ac7999dafc48");
            public static readonly Guid Symbol = new Guid("21176109-289e-4e85-8166-12fe22532f02");
            public static readonly Guid IsTolerancePercent = new Guid("b9682705-4c92-45c0-9984-a576c7ad6e08");
            public static readonly Guid UpperTolerance = new Guid("bf8e6c2f-e5a2-4e53-95f3-a9878c02fd27");
            public static readonly Guid CharacterTypeID = new Guid("050bcbee-1ee6-4b89-9b90-db69c1c81b87");
            public static readonly Guid ValueDate = new Guid("f17719d3-6f0c-4422-8b4f-ad5b8f01afc3");
            public static readonly Guid ValueReal = new Guid("fbb71747-9e42-4f4a-8798-a4d141e460da");
            public static readonly Guid MinValue = new Guid("5eb3b9c8-748a-4021-8601-bebdbea74e0e");
            public static readonly Guid DataType = new Guid("4915bf89-9943-48a7-97d6-8a494d3b78e2");
            public static readonly Guid ValueInteger = new Guid("956a250d-5869-4ddc-a035-30d3817cb34a");
            public static readonly Guid MaxValue = new Guid("027a4f3f-00cc-4ddc-b8d5-431198a21efb");
            public static readonly Guid Mode = new Guid("b3125a37-0a21-40bc-a5cc-f6219b453907");
            public static readonly Guid Comment = new Guid("e4a96e38-d195-437f-aafa-b6c0e8042ab7");
        }

        /// <summary>
        /// Relation GUIDs; CharacteristicGroup is also compared against the changed link's group in
        /// OnLinkChanged to react only to group relinks.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid LinkCharacterMeasure = new Guid("c97b6105-8c65-4cd8-b4fc-31af6ea4541a");
            public static readonly Guid CharacteristicGroup = new Guid("5c5a369d-1baf-4e1b-b35b-be0367c71d90");
        }

        /// <summary>
        /// Usage loader cache, built on first access of CharacteristicUsages and set back to null
        /// by the lifecycle overrides, so a fresh loader queries the server again.
        /// </summary>
        private CharacteristicUsageLoader _characteristicUsages;
        internal CharacteristicUsageLoader CharacteristicUsages => _characteristicUsages ?? (_characteristicUsages = new CharacteristicUsageLoader(this));

        #region Parameters

        public CharacteristicType Class => (CharacteristicType)base.Class;

        /// <summary>
        /// Each accessor resolves its parameter through the base indexer by its FieldKeys GUID and
        /// casts it to the expected parameter class.
        /// </summary>
        public StringParameter ValueString => (StringParameter)this[FieldKeys.ValueString];
        public BooleanParameter ValueYesNo => (BooleanParameter)this[FieldKeys.ValueYesNo];
        public StringParameter Summary => (StringParameter)this[FieldKeys.Summary];
        public BooleanParameter IsVariable => (BooleanParameter)this[FieldKeys.IsVariable];
        public DoubleParameter LowerTolerance => (DoubleParameter)this[FieldKeys.LowerTolerance];
        public BooleanParameter IsPercent => (BooleanParameter)this[FieldKeys.IsPercent];
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];
        public StringParameter Symbol => (StringParameter)this[FieldKeys.Symbol];
        public BooleanParameter IsTolerancePercent => (BooleanParameter)this[FieldKeys.IsTolerancePercent];
        public DoubleParameter UpperTolerance => (DoubleParameter)this[FieldKeys.UpperTolerance];
        public Int32Parameter CharacterTypeID => (Int32Parameter)this[FieldKeys.CharacterTypeID];
        public DateTimeParameter ValueDate => (DateTimeParameter)this[FieldKeys.ValueDate];
        public DoubleParameter ValueReal => (DoubleParameter)this[FieldKeys.ValueReal];
        public DoubleParameter MinValue => (DoubleParameter)this[FieldKeys.MinValue];
        public Int32Parameter DataType => (Int32Parameter)this[FieldKeys.DataType];
        public Int32Parameter ValueInteger => (Int32Parameter)this[FieldKeys.ValueInteger];
        public DoubleParameter MaxValue => (DoubleParameter)this[FieldKeys.MaxValue];
        public StringParameter Mode => (StringParameter)this[FieldKeys.Mode];
        public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];
        #endregion

        #region Links

        /// <summary>
        /// The measure link goes through the generic GetObject and SetLinkedObject by relation key,
        /// while the group link below uses the typed OneToOneLink.
        /// </summary>
        public ReferenceObject LinkCharacterMeasure
        {
            get { return GetObject(RelationKeys.LinkCharacterMeasure); }
            set { SetLinkedObject(RelationKeys.LinkCharacterMeasure, value); }
        }
        public CharacteristicGroupReferenceObject CharacteristicGroup
        {
            get { return CharacteristicGroupLink.GetLinkedObject<CharacteristicGroupReferenceObject>(); }
            set { CharacteristicGroupLink.SetLinkedObject(value); }
        }
        /// <summary>
        /// Found by relation key on every access; the sync and async group accessors and the
        /// validation and save-set logic all go through it.
        /// </summary>
        internal OneToOneLink CharacteristicGroupLink => Links.ToOne.Find(RelationKeys.CharacteristicGroup);
        public ValueTask<CharacteristicGroupReferenceObject> GetCharacteristicGroupAsync(CancellationToken token = default)
        {
            return CharacteristicGroupLink.GetLinkedObjectAsync<CharacteristicGroupReferenceObject>(token);
        }
        #endregion

        [Obsolete("Use GetIsVariableAsync")]
        public ValueTask<BooleanParameter> GetIsVariableValueAsync(CancellationToken token = default)
        {
            return GetAsync<BooleanParameter>(FieldKeys.IsVariable, token);
        }

        /// <summary>
        /// Async read of IsVariable; TryLoadAsync uses it to skip server loading for variable
        /// characteristics.
        /// </summary>
        public ValueTask<BooleanParameter> GetIsVariableAsync(CancellationToken token = default)
        {
            return GetAsync<BooleanParameter>(FieldKeys.IsVariable, token);
        }

        /// <summary>
        /// True only when the loader holds at least one usage; a new or variable characteristic
        /// always yields false because the loader never loads it.
        /// </summary>
        public bool CharacteristicUsagesExists() => CharacteristicUsages.GetCount() > 0;

        public async Task<bool> CharacteristicUsagesExistsAsync(CancellationToken token = default) => 
            await CharacteristicUsages.GetCountAsync(token).ConfigureAwait(false) > 0;

        /// <summary>
        /// Counts only usages other than the one this link itself forms, and the link's slave group
        /// must be the characteristic reference. Example: if the server lists just the record built
        /// from this characteristic and the link's group and master object, the result is false;
        /// one more record makes it true.
        /// </summary>
        public bool CharacteristicUsagesExists(OneToManyLink toCharacteristicsLink)
        {
            if (toCharacteristicsLink == null)
                throw new ArgumentNullException(nameof(toCharacteristicsLink));
            if (toCharacteristicsLink.LinkGroup.SlaveGroup.Guid != CharacteristicReference.ReferenceId)
                throw new ArgumentException(nameof(toCharacteristicsLink.LinkGroup.SlaveGroup));

            List<CharacteristicUsageData> usages = CharacteristicUsages.GetData();
            if (usages == null || usages.Count <= 0)
                return false;

            // Matching relies on CharacteristicUsageData.Equals against this record of
            // characteristic id, link group id, and the master object's class id and object id.
            CharacteristicUsageData ignoreUsage = 
                CharacteristicUsageLoader.GetUsageData(this, toCharacteristicsLink);

            return usages.Any(u => !u.Equals(ignoreUsage));
        }

        /// <summary>
        /// Async counterpart; it resolves the slave group with GetSlaveGroupAsync and loads usages
        /// with GetDataAsync before the same filtering.
        /// </summary>
        public async Task<bool> CharacteristicUsagesExistsAsync(OneToManyLink toCharacteristicsLink,
            CancellationToken token = default)
        {
            if (toCharacteristicsLink == null)
                throw new ArgumentNullException(nameof(toCharacteristicsLink));
            if ((await toCharacteristicsLink.LinkGroup.GetSlaveGroupAsync(token).ConfigureAwait(false)).Guid != 
                CharacteristicReference.ReferenceId)
                throw new ArgumentException(nameof(toCharacteristicsLink.LinkGroup.SlaveGroup));

            List<CharacteristicUsageData> usages = await CharacteristicUsages.GetDataAsync(token).ConfigureAwait(false);
            if (usages == null || usages.Count <= 0)
                return false;

            CharacteristicUsageData ignoreUsage =
                CharacteristicUsageLoader.GetUsageData(this, toCharacteristicsLink);

            return usages.Any(u => !u.Equals(ignoreUsage));
        }

        /// <summary>
        /// Without a context the base copy runs. When linked prototypes are copied, a new object is
        /// always made. Otherwise a non-variable characteristic is returned as itself if the
        /// context asks to link permanent ones, and any other case makes a copy.
        /// </summary>
        internal override ReferenceObject CopyTo(Reference reference, CopyToOptions options = CopyToOptions.None,
            CopyReferenceObjectsContext context = null)
        {
            if (context == null)
                return base.CopyTo(reference, options, context);
            if (context.CopyLinkedPrototypes) // копирование характеристик с прототипами
                return reference.CopyReferenceObject(this, context).GetNewObject(this);
            if (!IsVariable.Value && context.LinkPermanentCharacteristicsOnCopy) // постоянные характеристики
                return this; // их не копируем, а используем существующие
            return reference.CopyReferenceObject(this, context).GetNewObject(this);
        }

        #region ReferenceObject

        /// <summary>
        /// Base runs first, then the usage loader is dropped so cached usages are not reused after
        /// reload; the next four overrides follow the same order for parameter reload, save, cancel
        /// and delete.
        /// </summary>
        protected override void OnReloadObject(bool throwOnError, bool lockObject)
        {
            base.OnReloadObject(throwOnError, lockObject);
            _characteristicUsages = null;
        }

        protected override void OnReloadParameters()
        {
            base.OnReloadParameters();
            _characteristicUsages = null;
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            _characteristicUsages = null;
        }

        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            base.OnCancelChanges(isAdded, prototype);
            _characteristicUsages = null;
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            _characteristicUsages = null;
        }

        /// <summary>
        /// Change rights are needed on the master object and on the group, each only when present;
        /// because of &amp;&amp; the group check runs only after the master check passes, and with
        /// throwOnError the first failure throws.
        /// </summary>
        protected override bool OnValidateEdit(bool throwOnError) =>
            OnValidateChangeMasterObject(throwOnError) && OnValidateChangeCharacteristicGroup(throwOnError);

        /// <summary>
        /// The usage check comes last, so the server is queried for usages only once both rights
        /// checks have passed.
        /// </summary>
        protected override bool OnValidateDelete(bool throwOnError) =>
            OnValidateChangeMasterObject(throwOnError) && OnValidateChangeCharacteristicGroup(throwOnError)
                && OnValidateCharacteristicUsage(throwOnError);

        /// <summary>
        /// A null MasterObject counts as allowed.
        /// </summary>
        private bool OnValidateChangeMasterObject(bool throwOnError)
        {
            bool result = MasterObject is null || AccessRights.IsCommandAllowed(AccessType.Object.Change, MasterObject);
            if (throwOnError && !result)
                throw new InvalidOperationException(Messages.NoRightsForOperation);
            return result;
        }

        /// <summary>
        /// Reading CharacteristicGroup resolves the link; with no linked group the check passes.
        /// </summary>
        private bool OnValidateChangeCharacteristicGroup(bool throwOnError)
        {
            bool result = CharacteristicGroup is null 
                || AccessRights.IsCommandAllowed(AccessType.Object.Change, CharacteristicGroup);
            if (throwOnError && !result)
                throw new InvalidOperationException(Messages.NoRightsForOperation);
            return result;
        }

        /// <summary>
        /// Refuses deletion while the loader reports usages beyond the one formed by the
        /// reference's current link; see IsDeleteAllowed.
        /// </summary>
        private bool OnValidateCharacteristicUsage(bool throwOnError)
        {
            bool result = CharacteristicUsages.IsDeleteAllowed();
            if (throwOnError && !result)
                throw new InvalidOperationException(Messages.DeleteCharacteristicWithUsagesError);
            return result;
        }

        internal CharacteristicReferenceObject(CharacteristicReference reference)
            : base(reference)
        { }

        /// <summary>
        /// Before the edit begins, a group carrying any actual signature is enlisted so it is saved
        /// together with this characteristic; the base call follows.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            CharacteristicGroupReferenceObject group = CharacteristicGroup;
            if (group != null)
            {
                if (group.Signatures.Any(s => s.Actual))
                    TryAddGroupToSaveSet(group);
            }
            base.OnBeginChanges(isAdded);
        }

        /// <summary>
        /// Only changes to the group relation matter here. The added group and the removed group
        /// are both enlisted with no signature check, so each is marked modified and saved with
        /// this change.
        /// </summary>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);

            if (link.LinkGroup.Guid != RelationKeys.CharacteristicGroup)
                return;

            if (addedObject != null)
                TryAddGroupToSaveSet(addedObject);
            if (removedObject != null)
                TryAddGroupToSaveSet(removedObject);
        }

        /// <summary>
        /// The group validates this characteristic before the base save and throws to stop it;
        /// without a group the base save runs directly.
        /// </summary>
        protected override bool OnSaving()
        {
            CharacteristicGroup?.ValidateOrThrowCharacteristic(this);
            return base.OnSaving();
        }

        /// <summary>
        /// Same order as OnSaving, using the async group lookup and async validation.
        /// </summary>
        protected override async ValueTask<bool> OnSavingAsync(CancellationToken token)
        {
            var group = await GetCharacteristicGroupAsync(token).ConfigureAwait(false);
            if (group != null)
                await group.ValidateOrThrowCharacteristicAsync(this, token).ConfigureAwait(false);
            return await base.OnSavingAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Because of &amp;&amp;, the group update runs only after base deleting succeeds.
        /// </summary>
        protected override bool OnDeleting()
        {
            return base.OnDeleting() && OnDeletingCharacteristic();

            // Обновляем подпись у группы характеристик, если это необходимо.
            bool OnDeletingCharacteristic()
            {
                bool modified = true;
                CharacteristicGroupReferenceObject group = CharacteristicGroup;
                // The group is left untouched, and deletion proceeds, when it is missing, already
                // changing, has no actual signature or already belongs to a save set.
                if (group == null || group.Changing || !group.Signatures.Any(s => s.Actual)
                    || group.SaveSet != null || group.Changing)
                    return true;
                // Otherwise the group is opened for editing, marked modified and its changes
                // ended, and EndChanges decides the result; if editing cannot begin, deletion is
                // refused with false.
                if (group.TryBeginChanges(out _))
                {
                    if (group.BaseObject.IsModified |= modified)
                        return group.EndChanges();
                }
                return false;
            }
        }

        /// <summary>
        /// Skips groups that are deleted or in the recycle bin, and skips during copy operations.
        /// Otherwise it opens the group for editing if it isn't already changing, marks it
        /// modified, creates its save set when absent and adds this characteristic to it.
        /// </summary>
        private void TryAddGroupToSaveSet(ReferenceObject group)
        {
            if (group.IsDeleted || group.IsInRecycleBin)
                return;

            // Если хоть один из объектов с копируемых, то ничего не делаем.
            // Потом тут все равно добавят все объекты, которые должны быть в рамках операции копирования
            if (SaveSet is ReferenceObjectCopySet || group.SaveSet is ReferenceObjectCopySet)
                return;

            if (!group.Changing)
                group.BeginChanges(false);

            group.BaseObject.IsModified = true;
            if (group.SaveSet == null)
                group.CreateSaveSet();
            group.SaveSet.Add(this);
        }

        #endregion

        /// <summary>
        /// Loads usages from the server at most once per instance. New and variable characteristics
        /// are never loaded, and then every query acts as if no usages exist.
        /// </summary>
        internal class CharacteristicUsageLoader
        {
            private readonly CharacteristicReferenceObject _object;
            private List<CharacteristicUsageData> _usages;
            private bool _isLoaded;

            public CharacteristicUsageLoader(CharacteristicReferenceObject @object)
            {
                _object = @object ?? throw new ArgumentNullException(nameof(@object));
            }

            /// <summary>
            /// Returns a new list of records built from each cached entry, or an empty list when
            /// nothing was loaded; the cached list itself is not handed out.
            /// </summary>
            public List<CharacteristicUsageData> GetData()
            {
                if (!TryLoad())
                    return new List<CharacteristicUsageData>();
                return _usages.Select(u => new CharacteristicUsageData(u)).ToList();
            }

            public async ValueTask<List<CharacteristicUsageData>> GetDataAsync(CancellationToken token)
            {
                return await TryLoadAsync(token).ConfigureAwait(false)
                    ? _usages.Select(u => new CharacteristicUsageData(u)).ToList()
                    : new List<CharacteristicUsageData>();
            }
            
            /// <summary>
            /// Zero when the loader could not load.
            /// </summary>
            public int GetCount()
            {
                if (!TryLoad())
                    return 0;
                return _usages.Count;
            }

            public async ValueTask<int> GetCountAsync(CancellationToken token)
            {
                return await TryLoadAsync(token).ConfigureAwait(false)
                    ? _usages.Count
                    : 0;
            }

            /// <summary>
            /// Not loaded means deletion is allowed. With no current LinkInfo on the reference, any
            /// usage blocks deletion; with one, the usage formed by that link is ignored. Example:
            /// usages {A, B} with A matching the link leave {B}, so deletion is refused, while {A}
            /// alone allows it. Except compares with Equals and GetHashCode.
            /// </summary>
            internal bool IsDeleteAllowed()
            {
                if (!TryLoad())
                    return true;

                LinkInfo link = _object.Reference.LinkInfo;
                if (link == null)
                    return _usages.Count == 0;

                return _usages.Except(new[] { GetUsageData(_object, link) }).IsEmpty();
            }

            /// <summary>
            /// Builds a usage identity from the characteristic id, the link group id, and the link
            /// master object's class id and object id, so link.MasterObject has to be set.
            /// </summary>
            internal static CharacteristicUsageData GetUsageData(CharacteristicReferenceObject characteristic, LinkInfo link) =>
                new CharacteristicUsageData
                {
                    CharacteristicId = characteristic.Id,
                    LinkGroupId = link.LinkGroup.Id,
                    ClassId = link.MasterObject.Class.Id,
                    ObjectId = link.MasterObject.Id
                };

            /// <summary>
            /// Once loaded, later calls return true without checking IsNew or IsVariable again; a
            /// failed precondition leaves _isLoaded false, so it is checked again on each call.
            /// </summary>
            private bool TryLoad()
            {
                if (_isLoaded)
                    return true;

                if (_object.IsNew || _object.IsVariable.Value)
                    return false;

                _usages = _object.Reference.Connection.Server.GetCharacteristicUsages(_object.Id);
                // The flag is set only after the server call returns, so an exception leaves the
                // loader unloaded and a later call tries again.
                return _isLoaded = true;
            }

            /// <summary>
            /// Mirrors TryLoad, but reads IsVariable and the usages asynchronously.
            /// </summary>
            private async ValueTask<bool> TryLoadAsync(CancellationToken token)
            {
                if (_isLoaded)
                    return true;

                if (_object.IsNew || (await _object.GetIsVariableAsync(token).ConfigureAwait(false)).Value)
                    return false;

                _usages = await _object.Reference.Connection.Server.GetCharacteristicUsagesAsync(_object.Id, token).ConfigureAwait(false);
                return _isLoaded = true;
            }
        }
    }
}
