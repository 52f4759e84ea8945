/*
 * Declares the "on behalf of" system parameter of an object. It supplies only its fixed Guid,
 * localized name and comment, and the OnBehalfOf system type. Text storage, comparison operators
 * and user lookup of values all come from UserSystemParameterInfo.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class OnBehalfOnParameterInfo : UserSystemParameterInfo
    {
        public OnBehalfOnParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("A3BE8A28-F73A-4155-A3D6-7B7603506228"); }
        }

        public override string Name
        {
            get { return Texts.OnBehalfOfParameterName; }
        }

        public override string Comment
        {
            get { return Texts.OnBehalfOfParameterComment; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.OnBehalfOf; }
        }
    }
}
