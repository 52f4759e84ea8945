/*
 * Models a parameter whose Id, Guid, Name and Comment come from an alias link held in _alias
 * rather than from its base source data, while the remaining data is copied from a master
 * parameter or from aliased server data. Constructors either copy a master's source and then apply
 * an alias link, or read the alias and master key from aliased source data. The master parameter
 * itself is looked up lazily in the group by MasterAttributeKey. Equality and hashing use the
 * alias identity.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using ExtendedParameterReferenceLink = SelroLia.DOCs.Model.Structure.ExtendedParameterReferenceLink;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    class AliasedParameterInfo : ExtendedParameterInfo
    {
        /// <summary>
        /// Filled only by the MasterParameterInfo getter; assigning MasterAttributeKey later does
        /// not clear it.
        /// </summary>
        private ExtendedParameterInfo _masterParameterInfo;
        private ExtendedParameterReferenceLink _alias;

        public AliasedParameterInfo(ServerConnection connection, DOCs.Data.AliasedParameterInfo source, ParameterGroup group)
            : base(connection, source, group)
        {
            UpdateFromSource(source);
        }

        public AliasedParameterInfo(ServerConnection connection, DOCs.Data.ExtendedParameterInfo source)
            : base(connection, source)
        {
        }

        /// <summary>
        /// The master's source is copied first and the alias link applied after, so the link's
        /// values replace any alias taken from that source.
        /// </summary>
        public AliasedParameterInfo(
            ExtendedParameterInfo masterParameter,
            ExtendedParameterReferenceLink aliasInfo)
            : base(masterParameter?.Connection, masterParameter?.Group)
        {
            Refresh(masterParameter.Source);
            UpdateFromSource(aliasInfo);
            MasterAttributeKey = masterParameter.GetServerKey();
        }

        internal AliasedParameterInfo(ParameterGroup group, ExtendedParameterReferenceLink source)
            : base(source?.Connection, group)
        {
            UpdateFromSource(source);
        }

        /// <summary>
        /// Same order as the master-based constructor, but the master key comes from the raw data's
        /// Key instead of a server key call.
        /// </summary>
        internal AliasedParameterInfo(ServerConnection connection, ParameterGroup group, DOCs.Data.ParameterInfo masterParameter, ExtendedParameterReferenceLink aliasInfo)
            : base(connection, group)
        {
            Refresh(masterParameter);
            UpdateFromSource(aliasInfo);
            MasterAttributeKey = masterParameter.Key;
        }

        #region EXTERNAL PROPERTIES
        /// <inheritdoc/>
        public override int Id => Alias?.Key.Id ?? default;

        /// <inheritdoc/>
        public override Guid Guid => Alias?.Key.Guid ?? default;

        /// <inheritdoc/>
        public override string Name => Alias?.Alias ?? string.Empty;

        /// <inheritdoc/>
        public override string Comment => Alias?.Comment ?? string.Empty;

        /// <inheritdoc/>
        public override ExtendedParameterReferenceLink Alias => _alias;

        public int ClassId => Alias?.ClassId ?? default;
        #endregion // EXTERNAL PROPERTIES

        #region EXTERNAL MEMBERS
        /// <summary>
        /// Возвращает ключ связанного <see cref="GuidKey"/>атрибута
        /// </summary>
        public GuidKey MasterAttributeKey { get; set; }
        #endregion // EXTERNAL MEMBERS

        #region INTERNAL PROPERTIES
        public ExtendedParameterInfo MasterParameterInfo
        {
            get
            {
                // The lookup runs only when nothing is cached and both key and group exist; a
                // failed lookup stores null, so the next read searches again.
                if (_masterParameterInfo is null
                    && MasterAttributeKey != null
                    && Group != null)
                {
                    // The result is null when no parameter with that Guid exists or when the match
                    // is not an ExtendedParameterInfo.
                    _masterParameterInfo = Group.OneToOneParameters.Find(MasterAttributeKey.Guid) as ExtendedParameterInfo;
                }

                return _masterParameterInfo;
            }
        }
        #endregion // INTERNAL PROPERTIES

        #region INTERNAL MEMBERS
        /// <inheritdoc/>
        public override bool IsSupportedAliases => false;

        /// <inheritdoc/>
        public override bool IsVirtual => true;

        /// <inheritdoc/>
        public override void FixParameterState()
        {
            (Source as DOCs.Data.AliasedParameterInfo)?.FixParameterState();
        }

        /// <inheritdoc/>
        internal override void Refresh(DOCs.Data.ParameterInfo source)
        {
            base.Refresh(source);
            // Only aliased data re-derives the alias and master key; other source types leave the
            // current alias unchanged.
            UpdateFromSource(source as DOCs.Data.AliasedParameterInfo);
        }

        internal void SetAlias(ExtendedParameterReferenceLink alias)
        {
            _alias = alias;
        }

        /// <inheritdoc/>
        public override bool IsLinkedToGroup(int groupId)
        {
            return Alias?.GroupId == groupId;
        }

        /// <inheritdoc/>
        public override bool IsLinkedToGroupClass(int groupId, int classId)
        {
            if (Alias?.GroupId == groupId)
            {
                // ClassId 0 matches any class: with GroupId 5 and ClassId 0, (5, 12) gives true;
                // with ClassId 7, (5, 12) gives false.
                return Alias.ClassId == 0 || Alias.ClassId == classId;
            }

            return false;
        }

        private void UpdateFromSource(DOCs.Data.AliasedParameterInfo source)
        {
            if (source is null)
            {
                return;
            }

            // The alias link is rebuilt from the data's alias using this instance's connection.
            SetAlias(ExtendedParameterReferenceLink.Create(Connection, source.Alias));
            MasterAttributeKey = source.MasterAttributeKey;
        }

        private void UpdateFromSource(ExtendedParameterReferenceLink source)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Since && binds tighter than ||, server data is reloaded either when there is no
            // source yet and the link has a nonzero Id, or when the link has a non-empty alias and
            // the current source Guid differs from the link's Guid.
            if ((Source is null && source.Key.Id != default)
                || !string.IsNullOrEmpty(source.Alias)
                && Source != null && Source.Key.Guid != source.Guid)
            {
                var ref_value = Connection.Server.GetAliasedParameterInfo(source.Key.Id);
                if (ref_value is not null)
                {
                    // base.Refresh skips this class's override, so the alias from the server data
                    // is not applied; the passed link is set just below.
                    base.Refresh(ref_value);
                }
            }

            SetAlias(source);

            // An empty alias list fits IsSupportedAliases returning false.
            SetAliases(new ExtendedParameterReferenceLinksList(Connection, System.Linq.Enumerable.Empty<ExtendedParameterReferenceLink>()));
            // сбрасываем список псевдонимов
        }

        /// <summary>
        /// Сравнение
        /// </summary>
        /// <param name="obj">Другой объект</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var another = obj as AliasedParameterInfo;
            if (another is not null)
            {
                // Two aliased parameters are equal when they share a nonzero Id or a non-empty
                // Guid; objects of other types fall back to base equality.
                return Id != default && Id == another.Id
                    || Guid != Guid.Empty && Guid == another.Guid;
            }

            return base.Equals(obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Only the alias Guid feeds the hash, so an instance without an alias hashes
            // Guid.Empty.
            return Guid.GetHashCode();
        }
        #endregion //INTERNAL MEMBERS
    }
}
