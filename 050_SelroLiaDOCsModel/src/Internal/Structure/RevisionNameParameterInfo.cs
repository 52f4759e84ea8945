/*
 * Declares the revision-name system parameter as a nullable text column of unbounded length whose
 * comment is simply its localized name.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class RevisionNameParameterInfo : SystemParameterInfo
    {
        public RevisionNameParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("8D69BD40-0FE0-4BB1-9D1A-2E728F6CDC68"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.NVarChar; }
        }

        public override int Length
        {
            // -1 replaces the base Type.MaxSize, as in the other unbounded text parameters here.
            get { return -1; }
        }

        public override string Name
        {
            get { return Texts.RevisionText; }
        }

        public override string Comment
        {
            get { return Name; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.RevisionName; }
        }

        /// <summary>
        /// Overrides the SystemParameterInfo default of false, so this column may hold no value.
        /// </summary>
        public override bool Nullable
        {
            get { return true; }
        }
    }
}
