/*
 * Presents a registry key as a settings node. Subkeys are nodes and registry values are settings,
 * with types converted by ConfigurationValueConverter. Each object wraps one RegistryKey, and
 * _ownsKey decides whether Dispose closes it, so every node obtained here must be disposed by its
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

namespace SelroLia.DOCs.Common.Configuration
{
    /// <summary>
    /// IConfiguration over a registry key: nodes are subkeys, values are registry values.
    /// </summary>
    internal sealed class RegistryConfiguration : IConfiguration
    {
        private readonly RegistryKey _key;
        private readonly bool _writable;
        private readonly bool _ownsKey;

        private RegistryConfiguration(RegistryKey key, bool writable, bool ownsKey = true)
        {
            _key = key;
            _writable = writable;
            _ownsKey = ownsKey;
        }

        internal static RegistryConfiguration Open(RegistryKey parent, string subKey, bool writable)
        {
            // An empty subKey wraps the parent itself without owning it, so disposing the result
            // leaves a hive or caller key open.
            if (string.IsNullOrEmpty(subKey))
                return new RegistryConfiguration(parent, writable, false);

            // When writable, CreateSubKey creates any missing keys along the path; when read-only,
            // a missing key yields null.
            RegistryKey key = writable ? parent.CreateSubKey(subKey) : parent.OpenSubKey(subKey, false);
            return key == null ? null : new RegistryConfiguration(key, writable);
        }

        /// <summary>
        /// Over a key the caller owns: disposing the result does not close the key.
        /// </summary>
        internal static IConfiguration Wrap(RegistryKey key)
        {
            return new RegistryConfiguration(key, true, false);
        }

        public string Name
        {
            get
            {
                string name = _key.Name;
                int separator = name.LastIndexOf('\\');
                // For example, "HKEY_LOCAL_MACHINE\SOFTWARE\Server" gives "Server".
                return separator < 0 ? name : name.Substring(separator + 1);
            }
        }

        public IConfiguration CreateNode(string key)
        {
            // Opens the subkey writable, creating it if needed, whatever mode this node was opened
            // in.
            return new RegistryConfiguration(_key.CreateSubKey(key), true);
        }

        public IConfiguration GetNode(string key)
        {
            RegistryKey subKey = _key.OpenSubKey(key, _writable);
            return subKey == null ? null : new RegistryConfiguration(subKey, _writable);
        }

        public IEnumerable<IConfiguration> GetNodes()
        {
            // A subkey that OpenSubKey returns null for, such as one deleted since the names were
            // listed, is left out.
            return _key.GetSubKeyNames().Select(GetNode).Where(node => node != null).ToList();
        }

        public void DeleteNode(string key)
        {
            // Deletes the subkey with all its children; passing false means a missing key does not
            // throw.
            _key.DeleteSubKeyTree(key, false);
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            return ConfigurationValueConverter.FromStored(_key.GetValue(key), defaultValue);
        }

        public void SetValue<T>(string key, T value)
        {
            object stored = ConfigurationValueConverter.ToRegistry(value, out RegistryValueKind kind);
            _key.SetValue(key, stored, kind);
        }

        public void DeleteValue(string key)
        {
            _key.DeleteValue(key, false);
        }

        public void Dispose()
        {
            if (_ownsKey)
                _key.Dispose();
        }
    }
}
