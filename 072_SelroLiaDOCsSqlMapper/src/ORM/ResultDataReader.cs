/*
 * Builds one TResult per row of the current result set, and of each following one when
 * MultipleResult is set. Each object is filled either by running every supplied read action in
 * order or, when readActions.IsNullOrEmpty() is true, by matching field names from getFields to
 * public properties; TResult needs a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.ORM
{
    internal static class ResultDataReader
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static List<TResult> Read<TResult>(DbDataReader reader, SqlContext context, List<Action<TResult, DbDataReader>> readActions, Func<IEnumerable<string>> getFields)
        {
            bool multipleResult = context?.MultipleResult == true;
            var result = new List<TResult>();

            do
            {
                while (reader.Read())
                {
                    var resultObject = Activator.CreateInstance<TResult>();
                    if (readActions.IsNullOrEmpty())
                    {
                        // getFields is called again for every row; each name loses its first and
                        // last character, so "[Id]" becomes "Id", and a name shorter than two
                        // characters makes Substring throw.
                        var customFields = getFields().Select(f => f.Substring(1, f.Length - 2));
                        int idx = -1;
                        foreach (var field in customFields)
                        {
                            // idx counts every field, matched or not, and serves as the column
                            // ordinal, so the field list must follow the reader's column order;
                            // only int and string properties are set, and others keep their
                            // defaults.
                            idx++;
                            var property = typeof(TResult).GetProperty(field);
                            if (property == null)
                                continue;

                            if (property.PropertyType == typeof(int))
                                property.SetValue(resultObject, reader.GetInt32(idx));

                            else if (property.PropertyType == typeof(string))
                                property.SetValue(resultObject, reader.GetString(idx));
                        }
                    }
                    else
                    {
                        foreach (var read in readActions)
                        {
                            read(resultObject, reader);
                        }
                    }

                    result.Add(resultObject);
                }
            }
            while (multipleResult && reader.NextResult());

            return result;
        }
    }
}
