/*
 * Caches resource values per dictionary file and key for the life of the process, loading the file
 * through SharedResourceDictionary on the first miss.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public static class ResourceDictionaryManager
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static object GetValue(string uriString, string key)
        {
            // For example, uri "/A.xaml" and key "T" give the cache key "/A.xaml|T"; a null lookup
            // result is cached as well.
            string wrapperKey = $"{uriString}|{key}";

            if (_values.TryGetValue(wrapperKey, out object result))
                return result;

            ResourceDictionary dictionary = new SharedResourceDictionary {Source = new Uri(uriString, UriKind.RelativeOrAbsolute)};
            result = dictionary[key];
            _values[wrapperKey] = result;
            return result;
        }

        public static T GetValue<T>(string uriString, string key) where T : class
        {
            return GetValue(uriString, key) as T;
        }

        public static T LoadContent<T>(string uriString, string key) where T : DependencyObject
        {
            // Each call builds a fresh tree from the cached DataTemplate; a missing template or a
            // root not of type T gives null.
            return (GetValue<DataTemplate>(uriString, key))?.LoadContent() as T;
        }
    }
}
