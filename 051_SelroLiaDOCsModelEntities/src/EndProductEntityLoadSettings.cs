/*
 * Load settings for the end-product link of an owner's entities. The constructor looks up the
 * products classifier section in the owner's connection catalog and uses its description as the
 * master group. It passes the owner's master group as the link group. The link key is a fixed
 * constant rather than a group id.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Entities
{
    public class EndProductEntityLoadSettings : EntityLinkLoadSettings
    {
        #region Properties

        internal override LoadSettingsType Type => LoadSettingsType.EndProduct;

        #endregion

        #region Methods

        internal override int GetLinkKey() => 2147483640;

        public override string ToString() => Texts.EndProductText + " [" + MasterGroup.Name + "]";

        #endregion

        #region Constructors

        internal EndProductEntityLoadSettings(EntityLoadSettings owner)
            : base(owner, GetMasterGroup(owner), owner.MasterGroup)
        {
        }

        private static ParameterGroup GetMasterGroup(EntityLoadSettings owner)
        {
            var section = owner.Connection.ReferenceCatalog.Find(SystemParameterGroups.ProductsClassifier);
            // A missing section and a section without a description both throw
            // InvalidOperationException, so construction stops here.
            if (section?.Description == null)
                throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, SystemParameterGroups.ProductsClassifier));

            return section.Description;
        }

        #endregion
    }
}
