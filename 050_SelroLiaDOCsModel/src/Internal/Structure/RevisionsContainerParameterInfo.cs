/*
 * Declares a Boolean system parameter of the IsRevisionsContainer system type, whose name and
 * comment come from the same localized text. Every other property keeps the SystemParameterInfo
 * defaults: indexed, visible, not nullable, and AnyChangeDenied.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class RevisionsContainerParameterInfo : SystemParameterInfo
    {
        public RevisionsContainerParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("ED75C3DB-5A83-4E82-AFF1-9515E13C0CD3"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Boolean; }
        }

        public override string Name
        {
            get { return Texts.RevisionsContainerText; }
        }

        public override string Comment
        {
            get { return Texts.RevisionsContainerText; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.IsRevisionsContainer; }
        }
    }
}
