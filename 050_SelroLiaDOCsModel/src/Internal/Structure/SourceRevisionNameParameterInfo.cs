/*
 * Declares the source-revision name as a nullable text system parameter whose name and comment
 * share one localized text.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class SourceRevisionNameParameterInfo : SystemParameterInfo
    {
        public SourceRevisionNameParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("74404549-9961-40B2-BBE3-D114C89EDF16"); }
        }

        /// <summary>
        /// Unlike RevisionNameParameterInfo, Length is not overridden, so the column size is the
        /// base Type.MaxSize of the text type.
        /// </summary>
        public override ParameterType Type
        {
            get { return ParameterType.NVarChar; }
        }

        public override string Name
        {
            get { return Texts.SourceRevisionColumnName; }
        }

        public override string Comment
        {
            get { return Texts.SourceRevisionColumnName; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.SourceRevisionName; }
        }

        /// <summary>
        /// Overrides the base default of false, allowing an empty value.
        /// </summary>
        public override bool Nullable
        {
            get { return true; }
        }
    }
}
