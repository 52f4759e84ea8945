/*
 * A ResourceDictionary that loads each source Uri once per process and lets later instances with
 * the same Uri merge that first instance instead of parsing the file again; in the designer it
 * behaves as a plain ResourceDictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    /// <summary>
    /// Разделяемый ResourceDictionary - заменяет собой обычный
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> _sharedDictionaries
            = new Dictionary<Uri, ResourceDictionary>();

        private Uri _sourceUri;

        public new Uri Source {
            get
            {
                // Returns the Uri as assigned, since instances that reuse a shared dictionary
                // never set base.Source.
                return IsInDesignMode ? base.Source : _sourceUri;
            }
            set
            {
                if (IsInDesignMode)
                {
                    base.Source = value;
                    return;
                }

                _sourceUri = value;

                // Keys are compared as Uri values, so a relative and an absolute Uri for the same
                // file are cached separately; a null Uri makes this lookup throw.
                if (!_sharedDictionaries.TryGetValue(value, out ResourceDictionary sd))
                {
                    base.Source = value;
                    _sharedDictionaries.Add(value, this);
                }
                else MergedDictionaries.Add(sd);
            }
        }

        public bool IsInDesignMode
        {
            get
            {
                var dpd = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject));
                return (bool)dpd.Metadata.DefaultValue;
            }
        }
    }
}
