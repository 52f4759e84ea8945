/*
 * Load settings for entities reached from an owner's settings through a link parameter group. The
 * constructor keeps the owner and the link group, and takes the cache and configuration flags from
 * the owner. The connection comes from the link group. An optional static reference is checked
 * against the link group on every assignment.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Entities
{
    public class EntityLinkLoadSettings : EntityLoadSettings
    {
        #region Fields

        private Reference _staticReference;

        #endregion

        #region Properties

        public override ServerConnection Connection => LinkGroup.Connection;

        public EntityLoadSettings Owner { get; }

        #region LinkGroup

        public ParameterGroup LinkGroup { get; }

        #endregion

        #region StaticReference

        public Reference StaticReference
        {
            get => _staticReference;
            set
            {
                // Validation runs before the store, so a rejected value throws and leaves the
                // previous reference in place; null is accepted and clears it.
                ValidateStaticReference(value);
                _staticReference = value;
            }
        }

        public RelationLoadSettings.RecursiveLoadDirection StaticReferenceHierarchyDirection { get; set; }

        #endregion

        #region ConfigurationSettings

        public override ConfigurationSettings ConfigurationSettings { get; set; }

        #endregion

        internal override LoadSettingsType Type => LoadSettingsType.Relation;

        #endregion

        #region Methods

        private void ValidateStaticReference(Reference reference)
        {
            if (reference == null) return;

            if (!reference.ParameterGroup.IsReference)
                throw new InvalidOperationException(nameof(reference.ParameterGroup.IsReference));

            // Unless the link group accepts any reference, the reference's group id must equal the
            // link's slave group id.
            if (!LinkGroup.IsAnyReferenceLink && reference.ParameterGroup.Id != LinkGroup.SlaveGroupId)
                throw new InvalidOperationException(nameof(LinkGroup.SlaveGroup));
        }

        internal virtual int GetLinkKey() => LinkGroup.Id;

        /// <summary>
        /// Multiplication binds tighter than XOR: with base key 5 and link group id 2, 2*397 is 794
        /// and 5^794 is 799.
        /// </summary>
        internal override int GetKey() => (base.GetKey() ^ LinkGroup.Id * 397);

        public override string ToString() => Texts.Link + ": " + LinkGroup.Name + " [" + MasterGroup.Name + "]";

        #endregion

        #region Constructors

        internal EntityLinkLoadSettings(EntityLoadSettings owner, ParameterGroup masterGroup, ParameterGroup linkGroup)
            : base(masterGroup, false)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            LinkGroup = linkGroup ?? throw new ArgumentNullException(nameof(linkGroup));

            // A null master group, or one without configuration support, turns the flag off
            // whatever the owner uses.
            UseConfigurationSettings = (masterGroup?.SupportsConfigurationSettings == true) && owner.UseConfigurationSettings;
            UseCache = owner.UseCache;
        }

        #endregion
    }
}
