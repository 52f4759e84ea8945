/*
 * Maps each signature parameter to a display name, a display name for its value type, and the .NET
 * type of its value, using three parallel switches. A parameter added to the enum needs a case in
 * each switch. Otherwise it falls to the default: an empty string for the two texts and null for
 * the value type.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    public static class SignatureParameterExtensions
    {
        /// <summary>
        /// Returns localized column captions from the resource texts; User reuses the general user
        /// text.
        /// </summary>
        public static string GetName(this SignatureParameter parameter)
        {
            switch (parameter)
            {
                case SignatureParameter.LastName: return Texts.SignatureLastNameColumnText;
                case SignatureParameter.ShortName: return Texts.SignatureShortNameColumnText;
                case SignatureParameter.Date: return Texts.SignatureDateColumnText;
                case SignatureParameter.Resolution: return Texts.SignatureResolutionColumnText;
                case SignatureParameter.SignatureImage: return Texts.SignatureImageColumnText;
                case SignatureParameter.Type: return Texts.SignatureTypeColumnText;
                case SignatureParameter.IsSet: return Texts.SignatureIsSetText;
                case SignatureParameter.User: return Texts.User;
                case SignatureParameter.IsActual: return Texts.SignatureIsActualText;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Groups parameters by value kind. For example, Date gives the date-time type text, and
        /// IsSet and IsActual give the boolean one. The grouping must stay in line with
        /// GetValueType.
        /// </summary>
        public static string GetTypeDescription(this SignatureParameter parameter)
        {
            switch (parameter)
            {
                case SignatureParameter.LastName:
                case SignatureParameter.ShortName:
                case SignatureParameter.Resolution:
                case SignatureParameter.Type: return Texts.StringText;
                case SignatureParameter.Date: return Texts.DateTimeParameterTypeText;
                case SignatureParameter.SignatureImage: return Texts.ImageParameterTypeText;
                case SignatureParameter.IsSet:
                case SignatureParameter.IsActual: return Texts.BooleanParameterTypeText;
                case SignatureParameter.User: return Texts.ReferenceObject;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// For example, SignatureImage yields byte[] and User yields ReferenceObject. Callers get
        /// null for an unmapped value and must check for it before use.
        /// </summary>
        public static Type GetValueType(this SignatureParameter parameter)
        {
            switch (parameter)
            {
                case SignatureParameter.LastName:
                case SignatureParameter.ShortName:
                case SignatureParameter.Resolution:
                case SignatureParameter.Type: return typeof(string);
                case SignatureParameter.Date: return typeof(DateTime);
                case SignatureParameter.SignatureImage: return typeof(byte[]);
                case SignatureParameter.IsSet:
                case SignatureParameter.IsActual: return typeof(bool);
                case SignatureParameter.User: return typeof(ReferenceObject);
                default: return null;
            }
        }
    }
}
