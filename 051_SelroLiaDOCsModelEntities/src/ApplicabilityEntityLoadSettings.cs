/*
 * Load settings for the applicability link of an owner's entities. The constructor looks up the
 * applicability section in the owner's connection catalog and uses its description as the master
 * group. It passes the owner's master group as the link group. The link key is a fixed constant,
 * not the link group id.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Entities
{
    public class ApplicabilityEntityLoadSettings : EntityLinkLoadSettings
    {
        #region Properties

        internal override LoadSettingsType Type => LoadSettingsType.Applicability;

        #endregion

        #region Methods

        internal override int GetLinkKey() => 2147483642;

        public override string ToString() => Texts.Applicability + " [" + MasterGroup.Name + "]";

        #endregion

        #region Constructors

        internal ApplicabilityEntityLoadSettings(EntityLoadSettings owner)
            : base(owner, GetMasterGroup(owner), owner.MasterGroup)
        {
        }

        private static ParameterGroup GetMasterGroup(EntityLoadSettings owner)
        {
            var section = owner.Connection.ReferenceCatalog.Find(SystemParameterGroups.ApplicabilityInProducts);
            // A missing section and a section without a description both throw, so no settings
            // object is created.
            if (section?.Description == null)
                throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, SystemParameterGroups.ApplicabilityInProducts));

            return section.Description;
        }

        #endregion
    }
}
