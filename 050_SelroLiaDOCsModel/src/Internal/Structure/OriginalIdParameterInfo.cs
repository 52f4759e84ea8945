/*
 * Declares a hidden integer system parameter whose name and comment share one localized text.
 * Unlike the SystemParameterInfo defaults, its ActivityStatus is Normal and IsVisible is false.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class OriginalIdParameterInfo : SystemParameterInfo
    {
        public OriginalIdParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("09976DAA-7880-4E39-9211-BBE5D94AA444"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Int; }
        }

        public override string Name
        {
            get { return Texts.SubstitutedLinkIdText; }
        }

        public override string Comment
        {
            get { return Texts.SubstitutedLinkIdText; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.OriginalId; }
        }

        /// <summary>
        /// Replaces the inherited AccessDenied status. EditType is not overridden, so the inherited
        /// AnyChangeDenied still applies.
        /// </summary>
        public override ParameterActivityStatus ActivityStatus
        {
            get { return ParameterActivityStatus.Normal; }
        }

        public override bool IsVisible
        {
            get { return false; }
        }
    }
}
