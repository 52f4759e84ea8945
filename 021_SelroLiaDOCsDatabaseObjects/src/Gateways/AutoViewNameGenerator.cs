using System;
using System.Globalization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Генератор имен объекта
    /// </summary>
    internal static class AutoViewNameGenerator
    {
        /// <summary>
        /// Counted against the engine's name length limit before the base name is shortened.
        /// </summary>
        private const string _viewNamePrefix = "av_";

        public static string Generate(DatabaseGateway database, ParameterGroup parameterGroup, ValueTables table, ExtendedParameterInfo extParameter = null)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            string typeAlias = table.GetTypeAlias(database.DatabaseServer);
            string setPostfix = parameterGroup.ExtendedParametersStorage?.GetSetNumberString() ?? string.Empty;
            // Oracle puts the type alias first, the other engines put it after the table name; the
            // set number is always last, or nothing when the group has no extended storage.
            string name = database.DatabaseServer == DatabaseServerType.Oracle
                ? typeAlias + parameterGroup.TableName + setPostfix
                : parameterGroup.TableName + typeAlias + setPostfix;

            // Reserves room for the prefix, so prefix plus the generated name stays within the
            // engine limit.
            int objectMaxNameLength = database.GetSystemObjectNameMaxLenUnsafe() - _viewNamePrefix.Length;

            name = _viewNamePrefix + DbSystemObjectsNameFactory.GenerateUniqueName(
                schema: database.Schema,
                platform: database.DatabaseServer,
                name: name,
                maxLength: objectMaxNameLength);

            if (extParameter != null)
            {
                int viewNumber = ExtendedParametersTablesHelper.GetExtendedParameterViewNumber(
                                                        database,
                                                        parameterGroup: parameterGroup,
                                                        extParameter: extParameter);

                // View number 0 adds no suffix; any other number n adds _n after the length check,
                // so the suffix is not counted against the limit.
                name += viewNumber == 0 ? "" : "_" + viewNumber;
            }

            // Upper-cased last so the prefix and view number suffix are included.
            if (database.DatabaseServer == DatabaseServerType.Oracle)
            {
                name = name.ToUpper(CultureInfo.InvariantCulture);
            }

            return name;
        }

        /// <summary>
        /// Получить псевдоним Join с именем автопредставления расширенных параметров БД
        /// </summary>
        /// <param name="autoViewName">Имя объекта автопредставления расширенных параметров</param>
        /// <param name="parameterGroup">Определяет группу, в которой находится параметр и задает псевдоним таблицы объекта</param>
        /// <returns>Псевдоним представления в запросе JOIN в БД</returns>
        public static string GetAutoViewJoinAlias(DatabaseGateway database, string autoViewName, ParameterGroup parameterGroup)
        {
            if (string.IsNullOrEmpty(autoViewName))
            {
                throw new ArgumentNullException(nameof(autoViewName));
            }

            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            // Примечание: Автопредставление может быть создано в группы (обычно это ссылка на объект более высокого уровня),
            //             но соединение всегда должно быть указано для объекта, к которому привязывается параметр
            string joinAlias = $"g{parameterGroup.Key.Id}_{autoViewName}";

            return database.GetPlatformAlias(joinAlias);
        }

        
        /// <summary>
        /// Получить псевдоним Join с именем автопредставления расширенных параметров БД
        /// </summary>
        /// <param name="autoViewName">Имя объекта автопредставления расширенных параметров</param>
        /// <param name="parameterPathAlias">Определяет псевдоним параметра в его группе и задает псевдоним таблицы объекта</param>
        /// <returns>Псевдоним представления в запросе JOIN в БД</returns>
        public static string GetAutoViewJoinAlias(DatabaseGateway database, string autoViewName, string parameterPathAlias)
        {
            if (string.IsNullOrEmpty(autoViewName))
            {
                throw new ArgumentNullException(nameof(autoViewName));
            }

            if (string.IsNullOrEmpty(parameterPathAlias))
            {
                throw new ArgumentNullException(nameof(parameterPathAlias));
            }

            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            // The path alias replaces the group id prefix, giving for example p1_av_x.
            string joinAlias = parameterPathAlias + "_" + autoViewName;

            return database.GetPlatformAlias(joinAlias);
        }
    }
}
