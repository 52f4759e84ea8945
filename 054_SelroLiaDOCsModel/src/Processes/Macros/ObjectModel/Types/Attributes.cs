/*
 * Declares two attributes that mark which properties of a macro provider type are registered or
 * excluded, and a loader that uses reflection to build the list of indexable property descriptions
 * for a type. Load rejects null and calls LoadInternal. LoadInternal returns a list already cached
 * in ProcessContextDataTypes.RegisteredProperties, or builds one. To build it, it collects the
 * base type's entries recursively (unless the type's TypeInfoAttribute sets NoIndexBaseClasses),
 * removes names listed in UnregisterPropertyAttribute, then adds entries for each public declared
 * property that has an InfoAttribute. The finished list is cached under the type, so later calls
 * get the same list instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes.Properties;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Processes.Events;

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types
{
    #region Вспомогательные атрибуты

    /// <summary>
    /// Атрибут, указывающий на свойства, которые будут зарегистрированы.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class RegisterPropertyAttribute : Attribute
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="RegisterPropertyAttribute"/>.
        /// </summary>
        public RegisterPropertyAttribute()
        { }

        /// <summary>
        /// Создает новый экземпляр класса <see cref="RegisterPropertyAttribute"/>.
        /// </summary>
        /// <param name="propertyName">Имя свойства.</param>
        public RegisterPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Создает новый экземпляр класса <see cref="RegisterPropertyAttribute"/> для свойства,
        /// зарегистрированного в родительском контексте (например, переменные родительской процедуры).
        /// </summary>
        public RegisterPropertyAttribute(string propertyName = null, string parentContext = null)
        {
            // Overload resolution prefers a constructor that needs no default arguments, so this
            // one is chosen only when a second argument is passed.
            PropertyName = propertyName;
            ParentContext = parentContext;
        }

        /// <summary>
        /// Возвращает имя свойства.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Возвращает имя родительского контекста свойства.
        /// </summary>
        public string ParentContext { get; }

        /// <summary>
        /// Возвращает или задает тип свойства.
        /// </summary>
        public PropertyType Type { get; set; }

        /// <summary>
        /// Возвращает строковое представление атрибута.
        /// </summary>
        public override string ToString()
        {
            // Returns null when the attribute was created without a name.
            return PropertyName;
        }
    }

    /// <summary>
    /// Атрибут, указывающий на свойства, которые будут удалены из автоматической индексации.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class UnregisterPropertyAttribute : Attribute
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="UnregisterPropertyAttribute"/>.
        /// </summary>
        /// <param name="propertyNames">Имена свойств.</param>
        public UnregisterPropertyAttribute(params string[] propertyNames)
        {
            // An explicit null for the params argument becomes an empty array, so the loader's
            // foreach and Contains over PropertyNames never see null.
            PropertyNames = propertyNames ?? Array.Empty<string>();
        }

        /// <summary>
        /// Возвращает имена свойств.
        /// </summary>
        public string[] PropertyNames { get; }

        /// <summary>
        /// Возвращает строковое представление атрибута.
        /// </summary>
        public override string ToString()
        {
            // For example, names A and B give "A; B".
            return string.Join("; ", PropertyNames);
        }
    }

    #endregion

    /// <summary>
    /// Загрузчик свойств.
    /// </summary>
    internal static class PropertyLoader
    {
        /// <summary>
        /// DeclaredOnly limits the scan to properties declared on the type itself; inherited ones
        /// arrive through the recursive call on the base type instead.
        /// </summary>
        private const BindingFlags _loadFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.Public;

        /// <summary>
        /// Получает доступные (для индексации) свойства и категории свойств.
        /// </summary>
        /// <param name="macroProviderType">Тип макросного провайдера поля.</param>
        /// <returns>Список данных свойств для индексации.</returns>
        public static List<ConnectedPropertyInfo> Load(Type macroProviderType)
        {
            if (macroProviderType == null)
            {
                throw new ArgumentNullException(nameof(macroProviderType));
            }

            return LoadInternal(macroProviderType);
        }

        private static List<ConnectedPropertyInfo> LoadInternal(Type macroProviderType)
        {
            // On a hit, the stored list itself is returned, not a copy, so a caller that changes
            // it changes the cached entry.
            if (ProcessContextDataTypes.RegisteredProperties.TryGetValue(macroProviderType, out List<ConnectedPropertyInfo> properties))
            {
                return properties;
            }

            properties = new List<ConnectedPropertyInfo>();

            var baseType = macroProviderType.BaseType;
            var typeInfoAttribute = macroProviderType.GetCurrentLanguageAttribute<TypeInfoAttribute>();
            // A missing attribute counts as false, so base classes are indexed by default.
            var noBaseTypeProperties = (typeInfoAttribute?.NoIndexBaseClasses ?? false);

            if (baseType != null && !noBaseTypeProperties)
            {
                // Recursion climbs until BaseType is null, and each level is cached on the way.
                // AddRange copies the entries into this type's new list, so the removals below
                // leave the base type's cached list untouched.
                var baseProperties = LoadInternal(baseType);
                properties.AddRange(baseProperties);
            }

            var unregisterProperties = macroProviderType.GetAttribute<UnregisterPropertyAttribute>();
            if (unregisterProperties != null)
            {
                foreach (string propertyName in unregisterProperties.PropertyNames)
                {
                    // Only the first entry with each listed name is removed; other inherited
                    // entries with the same name, such as those from several RegisterProperty
                    // attributes, remain.
                    ConnectedPropertyInfo unsupportedProperty = properties.FirstOrDefault(p => p.Name == propertyName);
                    if (unsupportedProperty != null)
                    {
                        properties.Remove(unsupportedProperty);
                    }
                }
            }

            var propertyCollection = macroProviderType.GetProperties(_loadFlags);

            foreach (PropertyInfo pi in propertyCollection)
            {
                var attribute = pi.GetCurrentLanguageAttribute<InfoAttribute>();
                if (attribute == null)
                {
                    continue;
                }

                PropertyInfo key;
                if (attribute.Key != null)
                {
                    // Key redirects to another property declared on the same type. If that
                    // property is absent or has no InfoAttribute, the current property is skipped.
                    // Otherwise name, type and register attributes are taken from the key
                    // property, while the description fallback still uses the current property's
                    // name.
                    key = propertyCollection.FirstOrDefault(p => p.Name == attribute.Key);
                    if (key == null || key.GetAttribute<InfoAttribute>() == null)
                    {
                        continue;
                    }
                }
                else
                {
                    key = pi;
                }

                var propertyName = key.Name;
                // Listed names also block the type's own declarations, not only inherited entries.
                if (unregisterProperties?.PropertyNames.Contains(propertyName) ?? false)
                {
                    continue;
                }

                var code = key.Name;
                string description;
                // Description priority is AdditionalName, then Name, then the declaring property's
                // own name.
                if (attribute.AdditionalName != null)
                {
                    description = attribute.AdditionalName;
                }
                else if (attribute.Name != null)
                {
                    description = attribute.Name;
                }
                else
                {
                    description = pi.Name;
                }

                // The type from GetRealType is used when it is not null; otherwise the declared
                // property type is used.
                var propertyType = AccessorManager.GetRealType(key.PropertyType) ?? key.PropertyType;

                var registerAttributes = key.GetAttributes<RegisterPropertyAttribute>().ToArray();
                // Without register attributes, the property yields a single Connected entry under
                // the key property's name.
                if (registerAttributes.Length == 0)
                {
                    var connectedProperty = CreateInfo(PropertyType.Connected, propertyName, propertyType, description, code);
                    if (connectedProperty != null)
                    {
                        properties.Add(connectedProperty);
                    }
                }
                else
                {
                    foreach (var registerAttribute in registerAttributes)
                    {
                        // Each register attribute yields its own entry. A non-null PropertyName in
                        // the attribute replaces the key name, while code stays the key property's
                        // name.
                        var connectedProperty = CreateInfo(registerAttribute.Type, registerAttribute.PropertyName ?? propertyName, propertyType, description, code);
                        if (connectedProperty != null)
                        {
                            properties.Add(connectedProperty);
                        }
                    }
                }
            }

            // The list is stored only after it is fully built, so later calls for this type, or
            // for subclasses recursing into it, hit the cache.
            ProcessContextDataTypes.RegisteredProperties.Add(macroProviderType, properties);
            return properties;
        }

        private static ConnectedPropertyInfo CreateInfo(PropertyType type, string name, Type propertyType, string description, string code)
        {
            switch (type)
            {
                case PropertyType.Connected:
                    return new ConnectedPropertyInfo(name, description, type, propertyType, code);
                case PropertyType.Variable:
                    // Variable kinds ignore propertyType and get a format that wraps a name in
                    // brackets and quotes; for example, {0} = Total gives ["Total"].
                    return new VariableGroupedPropertyInfo(name, description, type, code, @"[""{0}""]");
                case PropertyType.ParentVariable:
                    return new ParentVariableGroupedPropertyInfo(name, description, type, code, @"[""{0}""]");
                case PropertyType.ChildVariable:
                    return new ChildVariableGroupedPropertyInfo(name, description, type, code, @"[""{0}""]");
                default:
                    // Any other kind yields null, and the loader skips null results.
                    return null;
            }
        }
    }
}
