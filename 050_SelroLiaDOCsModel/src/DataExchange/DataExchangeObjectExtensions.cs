/*
 * Extension that turns the icon bytes of any IDataExchangeObjectWithIcon into an IconImage.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.DataExchange
{
    public static class DataExchangeObjectExtensions
    {
        public static IconImage GetIconImage(this IDataExchangeObjectWithIcon dataExchangeObject)
        {
            // A null receiver throws ArgumentNullException instead of returning null.
            if (dataExchangeObject == null)
            {
                throw new ArgumentNullException(nameof(dataExchangeObject));
            }

            if (!dataExchangeObject.Icon.IsNullOrEmpty())
            {
                return IconImage.GetIconImage(dataExchangeObject.Icon);
            }

            // Reached when IsNullOrEmpty reports no icon bytes, so callers must handle a null
            // result.
            return null;
        }
    }
}
