/*
 * Contract for an adapter exposing a settable callback that takes an object and a string, a type
 * check, and subscribe and unsubscribe calls over a view model's PropertyData array.
 */
using System;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters
{
    public interface IPropertyChangeAdapter
    {
        Action<object, string> Handler { get; set; }

        bool CanSubscribe(Type type);
        void Subscribe(object vm, PropertyData[] properties);
        void Unsubscribe(object vm, PropertyData[] properties);
        /// <summary>
        /// Takes a property name, the view model and property types, and a callback that accepts a
        /// PropertyData; returns a bool.
        /// </summary>
        bool TryAddProperty(string propertyName, Type vmType, Type propertyType, Action<PropertyData> register);
    }
}
