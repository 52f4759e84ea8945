using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DbObfuscatorCore.Classes;

namespace SelroLia.DOCs.DbObfuscatorCore.QueryBuilders
{
    internal static class SqlServerQueryBuilders
    {
        internal static Query BuildReferenceObfuscateQuery(DatabaseGateway database, ReferenceInfo reference)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            // An empty list is rejected because an UPDATE with nothing after SET is not valid SQL.
            if (reference.Parameters == null || reference.Parameters.Count == 0)
            {
                throw new InvalidOperationException(nameof(reference.Parameters));
            }

            var queryBuilder = new StringBuilder();
            queryBuilder.Append("UPDATE " + '[' + reference.TableName + ']' + " SET ");
            AppendObfuscatedFields(queryBuilder, reference.Parameters);
            return new RawQuery(database, queryBuilder.ToString(), false);
        }

        private static void AppendObfuscatedFields(StringBuilder builder, ParameterInfoCollection parameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            int parametersCount = parameters.Count;

            for (int i = 0; i < parametersCount; i++)
            {
                ParameterInfo parameter = parameters[i];
                AppendObfuscatedField(builder, parameter);

                // Commas go only between assignments, so three parameters yield "a=…,b=…,c=…" with
                // no trailing comma.
                if (i < parametersCount - 1)
                {
                    builder.Append(',');
                }
            }
        }

        private static void AppendObfuscatedField(StringBuilder builder, ParameterInfo parameter)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            builder.Append('[' + parameter.FieldName + ']');
            builder.Append('=');
            AppendObfuscatedFunction(builder, parameter);
        }

        private static void AppendObfuscatedFunction(StringBuilder builder, ParameterInfo parameter)
        {
            // A type that is unsupported or has no mapped function falls back to assigning the
            // column to itself, which keeps the SET list valid while leaving the value unchanged.
            if (!Consts.SupportedParameterTypes.Contains(parameter.ParameterType) || !Consts.ObfuscateFunctions.TryGetValue(parameter.ParameterType, out string obfuscateFunctionName))
            {
                builder.Append("[" + parameter.FieldName + "]");
                return;
            }

            builder.Append("[dbo].[" + obfuscateFunctionName + "](");
            builder.Append("[" + parameter.FieldName + "]");

            if (!Consts.NotSupportedUniqueObfuscation.Contains(parameter.ParameterType))
            {
                builder.Append(", 0");
            }

            if (obfuscateFunctionName == "ObfuscateString")
            {
                builder.Append($", {parameter.Length}");
            }

            builder.Append(')');
        }
    }
}
