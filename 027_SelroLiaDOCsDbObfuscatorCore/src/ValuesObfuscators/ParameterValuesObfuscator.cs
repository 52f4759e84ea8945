using System;
using System.Data;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Helpers;
using SelroLia.DOCs.DbObfuscatorCore.QueryBuilders;

namespace SelroLia.DOCs.DbObfuscatorCore.ValuesObfuscators
{
    internal static class ParameterValuesObfuscator
    {
        #region Methods

        /// <summary>
        /// Обфускация значений параметра ссылочного объекта
        /// </summary>
        internal static object Obfuscate(DatabaseGateway database, ReferenceInfo referenceInfo,
            DbDataReader reader, RawValuesObfuscator valuesObfuscator, int parameterIndex)
        {
            var isOracle = database.DatabaseServer == DatabaseServerType.Oracle;
            // parameterIndex is a reader column index while Parameters is zero-based. Reader
            // column 1 therefore maps to Parameters[0].
            var parameterInfo = referenceInfo.Parameters[parameterIndex - 1];
            var fieldInfo = referenceInfo.TableInfo.FindField(parameterInfo.FieldName);
            var isUnique = referenceInfo.TableInfo.IsFieldUnique(parameterInfo.FieldName);
            object rawValue = reader.IsDBNull(parameterIndex) ? DBNull.Value : reader.GetValue(parameterIndex);
            
            if (parameterInfo.ParameterType.IsString() && isOracle)
            {
                //GetString в Oracle требует обработки завершающего символа, если он возвращается
                //Получаем необработанную строку
                var rawString = reader.GetNotNullTerminatedString(parameterIndex, parameterInfo.Nullable);
                // A non-nullable Oracle string that is null or empty gets the database's basic
                // empty-string value. Other strings are masked within the field length.
                rawValue = !parameterInfo.Nullable && (rawString == null || string.IsNullOrEmpty(rawString.ToString()))
                    ? database.ValuesManager.BasicEmptyStringValue
                    : valuesObfuscator.ObfuscateString(rawString.ToString(), isUnique, fieldInfo.Length);
            }
            else if (parameterInfo.ParameterType == ParameterTypeId.UniqueIdentifier && isOracle)
            {
                //Так как GetString не работает, считываем guid как строку
                //все равно value получаем в виде байт, сразу пробуем преобразовать в гуид
                var rawString = reader.GetNotNullTerminatedString(parameterIndex, parameterInfo.Nullable);
                // Text that does not parse as a GUID gives Guid.Empty, which is then masked.
                var guid = ValuesHelper.GetGuidValue(rawString, Guid.Empty);
                // A NULL GUID becomes DBNull for nullable parameters and Guid.Empty otherwise.
                // Unique GUIDs go through the shared mapping.
                rawValue = rawString == DBNull.Value || rawString == null
                    ? parameterInfo.Nullable ? DBNull.Value : (object)Guid.Empty
                    : valuesObfuscator.ObfuscateGuid(guid, isUnique);
            }
            else
            {
                // Here the value read above is masked according to its runtime type.
                rawValue = valuesObfuscator.Obfuscate(rawValue, parameterInfo.ParameterType, fieldInfo.Length, isUnique);
            }
            return rawValue;
        }
        #endregion // Methods
    }
}
