using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Entities
{
    /// <summary>
    /// Load settings for start-product links; the master group is the products classifier, and the
    /// owner's group serves as the link group.
    /// </summary>
    public class StartProductEntityLoadSettings : EntityLinkLoadSettings
    {
        #region Properties

        internal override LoadSettingsType Type => LoadSettingsType.StartProduct;

        #endregion

        #region Methods

        /// <summary>
        /// A fixed key near int.MaxValue, the one EntityLoadSettings keeps start products under,
        /// different from the applicability and end-product keys.
        /// </summary>
        internal override int GetLinkKey() => 2147483641;

        public override string ToString() => Texts.StartProductText + " [" + MasterGroup.Name + "]";

        #endregion

        #region Constructors

        internal StartProductEntityLoadSettings(EntityLoadSettings owner)
            : base(owner, GetMasterGroup(owner), owner.MasterGroup)
        {
        }

        private static ParameterGroup GetMasterGroup(EntityLoadSettings owner)
        {
            var section = owner.Connection.ReferenceCatalog.Find(SystemParameterGroups.ProductsClassifier);
            // Both a missing section and a section without a description count as not found.
            if (section?.Description == null)
                throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, SystemParameterGroups.ProductsClassifier));

            return section.Description;
        }

        #endregion
    }
}
