/*
 * Declares the owner system parameter of an object, supplying only its fixed Guid, localized name
 * and comment, and the Owner system type. Text storage, operators and resolving users from ids,
 * Guids or full names come from UserSystemParameterInfo.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class OwnerParameterInfo : UserSystemParameterInfo
    {
        public OwnerParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("6CA904F3-FDBB-4047-BB4F-3F426FB27B35"); }
        }

        public override string Name
        {
            get { return Texts.OwnerParameterName; }
        }

        public override string Comment
        {
            get { return Texts.OwnerParameterComment; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.Owner; }
        }
    }
}
