/*
 * An immutable pair describing a registered collection type: the element type it enumerates and
 * the adapter key type matched for it.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings
{
    internal sealed class RegisteredCollectionTypeInfo
    {
        public readonly Type ItemType;
        public readonly Type AdapterType;

        public RegisteredCollectionTypeInfo(Type itemType, Type adapterType)
        {
            ItemType = itemType;
            AdapterType = adapterType;
        }
    }
}
