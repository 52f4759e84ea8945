/*
 * Gives each of the two handled signature states a display text from the resources. Any other
 * state value throws NotSupportedException with the enum's text form.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    public static class SignatureStateExtensions
    {
        public static string GetName(this SignatureState state)
        {
            switch (state)
            {
                case SignatureState.AddedOnly: return Texts.ParameterEditTypeChangeFromUIAllowed;
                case SignatureState.UserLocked: return Texts.ParameterEditTypeChangeFromGridAllowed;
                default: throw new NotSupportedException(state.EnumToString());
            }
        }
    }
}
