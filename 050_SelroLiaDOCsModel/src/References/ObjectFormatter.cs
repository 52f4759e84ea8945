/*
 * Turns a ReferenceObject into display text using an Override ObjectFormat. Each parameter format
 * produces one argument, and the arguments are either joined with spaces or passed to the format's
 * composite string. Create hands out one shared empty formatter for a null or non-Override format.
 * An empty formatter falls back to the base object's ToString.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    internal class ObjectFormatter
    {
        private readonly bool _isEmpty;
        private readonly ObjectFormat _objectFormat;
        private static ObjectFormatter _emptyFormatter;

        private ObjectFormatter(ObjectFormat objectFormat)
        {
            _objectFormat = objectFormat;
            // Validity is decided once, here. An Override format with no entries, or with a format
            // string that fails for that many arguments, behaves as empty.
            _isEmpty = !ObjectFormatter.IsValid(objectFormat);
        }

        internal static ObjectFormatter Create(ObjectFormat objectFormat)
        {
            // Every null or non-Override format gets the same empty instance, which is created the
            // first time one is needed.
            if (objectFormat == null || objectFormat.Type != ObjectFormatType.Override)
            {
                // Сохраняем единственный экземпляр
                return _emptyFormatter ?? (_emptyFormatter = new ObjectFormatter(null));
            }

            return new ObjectFormatter(objectFormat);
        }

        internal bool IsEmpty
        {
            get { return _isEmpty; }
        }

        internal string GetString(ReferenceObject ro)
        {
            if (ro == null)
            {
                return string.Empty;
            }

            if (IsEmpty)
            {
                return ro._baseObject.ToString();
            }

            int index = 0;
            // There is one argument slot per entry in list order, so {0}, {1}, ... in the format
            // string match the entries by position.
            var args = new object[_objectFormat.Count];

            foreach (ObjectParameterFormat objectParameter in _objectFormat)
            {
                ObjectValue objectValue = null;
                ReferencePath path = objectParameter.Path;

                if (path == null)
                {
                    // An entry whose link and parameter both failed to resolve yields a null value
                    // instead of reading the object.
                    objectValue = ObjectValue.Null;
                }

                else if (objectParameter.Link != null)
                {
                    Links.OneToOneLink linkToOne = ro.Links.ToOne.FirstOrDefault(l => l.LinkGroup == objectParameter.Link);
                    if (linkToOne == null)
                    {
                        // An object without the to-one link that the entry reaches through also
                        // yields a null value.
                        objectValue = ObjectValue.Null;
                    }
                    else if (ro.Reference.LinkInfo != null && !ro.Reference.LinkInfo.IsTableOneToMany && !linkToOne.IsLoaded)
                    {
                        // When the object's reference has link info that is not a one-to-many
                        // table and the link is not loaded, the value is not read. The literal "?"
                        // fills the slot, and the entry's own Format is not applied.
                        args[index] = "?";
                        index++;
                        continue;
                    }
                }

                if (objectValue == null)
                {
                    objectValue = ro.GetObjectValue(path, false);
                }

                // Without an entry format the raw Value is used, so the outer format string or the
                // join does the conversion. Otherwise ObjectValue formats the value itself.
                args[index] = string.IsNullOrWhiteSpace(objectParameter.Format)
                    ? objectValue.Value
                    : objectValue.ToString(objectParameter.Format, null);

                index++;
            }

            if (string.IsNullOrWhiteSpace(_objectFormat.Format))
            {
                // With no overall format string, arguments that print as empty are dropped.
                // Example: args {"A1", null, 5} give "A1 5".
                return string.Join(" ", args.Select(o => $"{o}").Where(o => !string.IsNullOrEmpty(o)));
            }

            return string.Format(_objectFormat.Format, args);
        }

        #region Helpers

        private static bool IsValid(ObjectFormat objectFormat)
        {
            if (objectFormat == null || objectFormat.Count == 0)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(objectFormat.Format))
            {
                try
                {
                    // The trial call uses an array of nulls of the entry count. A placeholder past
                    // that count or a malformed brace throws, and the format is then rejected.
                    // Example: "{0} {2}" with two entries fails.
                    string.Format(objectFormat.Format, new object[objectFormat.Count]);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
