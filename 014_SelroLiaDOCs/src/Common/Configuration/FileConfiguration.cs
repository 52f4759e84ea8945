/*
 * Presents an XML element tree as nested settings nodes. Every object wraps one element, and all
 * objects opened from one file share the first object as _root, which alone holds the file path
 * and the modified flag. Any change made through any node marks that root. Only disposing the root
 * writes the file, so changes made through child nodes are lost unless the root is disposed. Child
 * nodes inherit the root's writable mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SelroLia.DOCs.Common.Configuration
{
    /// <summary>
    /// IConfiguration over an XML settings file, used where there is no registry:
    /// &lt;Configuration&gt;&lt;Value Name="Port"&gt;21321&lt;/Value&gt;&lt;Node Name="Tasks"&gt;...&lt;/Node&gt;&lt;/Configuration&gt;.
    /// Names compare without regard to case, as registry names do. A writable file is written when
    /// its root is disposed.
    /// </summary>
    internal sealed class FileConfiguration : IConfiguration
    {
        private const string _nodeElement = "Node";
        private const string _valueElement = "Value";
        private const string _itemElement = "Item";
        private const string _nameAttribute = "Name";

        private readonly XElement _element;
        /// <summary>
        /// The object returned by Open is its own root; every child points to it.
        /// </summary>
        private readonly FileConfiguration _root;
        private readonly string _filePath;
        private readonly bool _writable;
        /// <summary>
        /// Only the root's flag is read or written, because child changes set _root._modified.
        /// </summary>
        private bool _modified;

        private FileConfiguration(XElement element, FileConfiguration root, string filePath, bool writable)
        {
            _element = element;
            _root = root ?? this;
            _filePath = filePath;
            _writable = writable;
        }

        internal static FileConfiguration Open(string filePath, bool writable)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            XElement element;
            if (File.Exists(filePath))
                element = XDocument.Load(filePath).Root;
            else if (writable)
                element = new XElement("Configuration");
            else
                return null;

            return new FileConfiguration(element, null, filePath, writable);
        }

        public string Name
        {
            // Child nodes use their Name attribute; the root element has none, so it takes the
            // file name without its extension.
            get { return (string)_element.Attribute(_nameAttribute) ?? Path.GetFileNameWithoutExtension(_root._filePath); }
        }

        public IConfiguration CreateNode(string key)
        {
            XElement node = Find(_nodeElement, key);
            // An existing node is returned even on a read-only file; the write check applies only
            // when a node must be added.
            if (node == null)
            {
                CheckWritable();
                node = new XElement(_nodeElement, new XAttribute(_nameAttribute, key));
                _element.Add(node);
                _root._modified = true;
            }

            return new FileConfiguration(node, _root, null, _writable);
        }

        public IConfiguration GetNode(string key)
        {
            XElement node = Find(_nodeElement, key);
            return node == null ? null : new FileConfiguration(node, _root, null, _writable);
        }

        public IEnumerable<IConfiguration> GetNodes()
        {
            // ToList fixes the set of nodes at the time of the call; nodes added later do not
            // appear in it.
            return _element.Elements(_nodeElement).Select(node => new FileConfiguration(node, _root, null, _writable)).ToList();
        }

        public void DeleteNode(string key)
        {
            Remove(_nodeElement, key);
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            XElement value = Find(_valueElement, key);
            if (value == null)
                return defaultValue;

            // A value with Item children, or any request for string[], reads as an item list,
            // which is empty if there are no items; otherwise the element's text is read.
            object stored = value.Elements(_itemElement).Any() || typeof(T) == typeof(string[])
                ? value.Elements(_itemElement).Select(item => item.Value).ToArray()
                : (object)value.Value;

            return ConfigurationValueConverter.FromStored(stored, defaultValue);
        }

        public void SetValue<T>(string key, T value)
        {
            CheckWritable();

            XElement element = Find(_valueElement, key);
            if (element == null)
            {
                element = new XElement(_valueElement, new XAttribute(_nameAttribute, key));
                _element.Add(element);
            }

            object stored = ConfigurationValueConverter.ToText(value);
            // ReplaceNodes drops the old contents, so rewriting a list value as text removes its
            // items, and the reverse also holds.
            if (stored is string[] items)
                element.ReplaceNodes(items.Select(item => new XElement(_itemElement, item)));
            else
                element.ReplaceNodes((string)stored);

            _root._modified = true;
        }

        public void DeleteValue(string key)
        {
            Remove(_valueElement, key);
        }

        public void Dispose()
        {
            // Child objects and unchanged or read-only roots return here, writing nothing.
            if (_root != this || !_writable || !_modified)
                return;

            string folder = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            // GetDirectoryName can return null, so the folder is created only when a folder part
            // exists.
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            new XDocument(_element).Save(_filePath);
            // After a save, further Dispose calls do nothing until another change is made.
            _modified = false;
        }

        private XElement Find(string elementName, string key)
        {
            // Names match case-insensitively, and only the first matching element counts; later
            // duplicates are never read or changed.
            return _element.Elements(elementName).FirstOrDefault(e => string.Equals((string)e.Attribute(_nameAttribute), key, StringComparison.OrdinalIgnoreCase));
        }

        private void Remove(string elementName, string key)
        {
            XElement element = Find(elementName, key);
            // Deleting a name that does not exist succeeds even on a read-only file, since the
            // write check comes after the lookup.
            if (element == null)
                return;

            CheckWritable();
            element.Remove();
            _root._modified = true;
        }

        private void CheckWritable()
        {
            if (!_writable)
                throw new InvalidOperationException($"The configuration file '{_root._filePath}' is opened read-only.");
        }
    }
}
