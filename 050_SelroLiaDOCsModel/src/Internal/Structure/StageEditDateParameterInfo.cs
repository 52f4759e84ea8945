/*
 * Declares the StageEditDate system parameter as a DateTime column with a localized name and a
 * separate localized comment.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class StageEditDateParameterInfo : SystemParameterInfo
    {
        /// <summary>
        /// The Guid is built once and kept in a static field, while the other system parameters
        /// here build a new Guid on every read. The value returned is the same either way.
        /// </summary>
        private static readonly Guid _guid = new Guid("377F4674-D4C5-4312-8AAA-51079A02E884");

        public StageEditDateParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return _guid; }
        }

        public override string Format
        {
            // "g" is the standard .NET general date/time pattern: a short date followed by a short
            // time in the current culture.
            get { return "g"; }
        }

        public override ParameterType Type
        {
            get { return ParameterType.DateTime; }
        }

        public override string Name
        {
            get { return Texts.StageEditDate; }
        }

        public override string Comment
        {
            get { return Texts.StageEditDateComment; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.StageEditDate; }
        }
    }
}
