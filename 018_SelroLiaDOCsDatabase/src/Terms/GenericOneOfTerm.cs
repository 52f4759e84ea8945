using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;



namespace SelroLia.DOCs.Database.Terms
{
    /// <summary>
    /// Represents a conditional expression to check whether the value of the specified database field is equal to any value from the specified list of values.
    /// </summary>
    /// <typeparam name="T">The type of the values in the list.</typeparam>
    public class GenericOneOfTerm<T> : OneOfTerm
    {
        public GenericOneOfTerm(String fieldName, IEnumerable<T> values, ParameterTypeId type, ParameterManager parameterManager)
            : base(fieldName)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (parameterManager == null) throw new ArgumentNullException("parameterManager");

            // The cap is read from the database gateway before any value is escaped, so the term
            // can split long lists by the server's limit.
            MaxInListItemsCount = parameterManager.Database.MaxInListItemsCount;

            // The sequence is enumerated once here; a lazy or one-shot source is not walked again.
            List<T> valuesList = values.ToList();

            InitInternals(parameterManager.Database);

            // Escape the parameters.
            Values = new String[valuesList.Count];
            // Values keeps input order and duplicates; an empty sequence gives an empty array.
            Int32 count = 0;
            foreach (var value in valuesList)
            {
                Values[count] = parameterManager.Escape(value, type);
                ++count;
            }
        }
    }
}
