using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Logging.Search;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class LogLoadSettings
    {
        /// <summary>
        /// A set of field names, so repeated adds of the same field are ignored.
        /// </summary>
        private readonly HashSet<string> _fields = new HashSet<string>();

        /// <summary>
        /// Gets the list of fields to load.
        /// </summary>
        public ReadOnlyCollection<string> Fields => _fields.ToList().AsReadOnly();

        /// <summary>
        /// Adds the specified field to the list of fields loadable from the Log.
        /// </summary>
        /// <param name="field">The field that should be loaded from the Log.</param>
        /// <returns>
        ///   <see langword="true"/> if addition was successful, <see langword="false"/> - otherwise.
        ///   Adding a field will fail if such a field has already been added, for example, when adding a copy of it.
        /// </returns>
        public bool Add(LogField field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            // Compares by FieldName only, so two different LogField objects with the same name
            // count as duplicates.
            return _fields.Add(field.FieldName);
        }

        /// <summary>
        /// Adds the specified fields to the list of fields that can be loaded from the Log.
        /// </summary>
        /// <param name="fields">The fields that should be loaded from the Log.</param>
        public void Add(params LogField[] fields)
        {
	        // A null array throws here, unlike the enumerable overload, which ignores null; a null
	        // element also throws.
	        foreach (var field in fields)
	        {
				Add(field);
	        }
        }

        /// <summary>
        /// Adds the specified fields to the list of fields that can be loaded from the Log.
        /// </summary>
        /// <param name="fields">The fields that should be loaded from the Log.</param>
        public void Add(IEnumerable<LogField> fields)
        {
	        // A null sequence does nothing, while null elements still throw from Add.
	        if(fields is null)
				return;

	        foreach (var field in fields)
	        {
				Add(field);
	        }
        }

        /// <summary>
        /// Clears list of fields loadable from the Log.
        /// </summary>
        public void Clear()
        {
            _fields.Clear();
        }

        /// <summary>
        /// Returns the live set, so internal callers can change it without a copy.
        /// </summary>
        internal HashSet<string> GetFields() => _fields;
	}
}
