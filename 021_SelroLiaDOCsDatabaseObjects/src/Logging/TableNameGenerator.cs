/*
 * Finds a free name for an object-structure log table. It starts from "LD_" plus the owner table
 * name, prepared by the database gateway, and adds "_1", "_2" and so on until NamePickup reports
 * the name unused for the group and table type.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public static class TableNameGenerator
    {
        /// <summary>
        /// Получить возможное имя таблицы.
        /// Проверка полного совпадения имени происходит в NamePickup
        /// </summary>
        /// <param name="masterTableName">Имя таблицы-"владельца" для таблицы журнала</param>
        public static string GetAvaliableTableName(LogEventSource logType, int parameterGroupId, string masterTableName, DatabaseGateway database)
        {
            // A blank or whitespace owner name yields an empty string and no lookup is made.
            if (string.IsNullOrWhiteSpace(masterTableName))
            {
                return "";
            }

            string baseName;

            TableType tableType;

            // Only ObjectStructure is handled; any other log source throws
            // ArgumentOutOfRangeException.
            if (logType == LogEventSource.ObjectStructure)
            {
                baseName = "LD_";
                tableType = TableType.LogDataChange;
            }
            else
            {
                throw new System.ArgumentOutOfRangeException($"logType = {logType}");
            }

            int itterations = 0;
            var currentName = baseName + masterTableName;
            // The prepared base name is kept in currentName, and every suffixed candidate is built
            // from it.
            currentName = database.PrepareTableName(currentName, string.Empty);
            string avaliableName = currentName;

            // The loop has no upper bound; it ends only when a free name is found.
            while (true)
            {
                itterations++;

                if (!database.NamePickup.IsTableNameOccupied(avaliableName, parameterGroupId, tableType))
                {
                    break;
                }

                // Example: if the first "LD_Docs" candidate is taken, itterations is 1 and the
                // next candidate gets "_1"; if that is taken too, the next gets "_2".
                avaliableName = database.PrepareTableName(currentName, "_" + itterations);
            }

            return avaliableName;
        }
    }
}
