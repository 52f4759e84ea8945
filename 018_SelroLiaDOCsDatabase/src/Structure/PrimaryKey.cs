/*
 * Holds the table name, the constraint name and the key field names of a primary key, all set once
 * in the constructor. Clone builds a new instance, passing the field array through CloneHelper,
 * and ToString gives the same text as the debugger display.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Информация о первичном ключе.</summary>
    [System.Diagnostics.DebuggerDisplay("PrimaryKey: Table={TableName}; Key={KeyName}; Fields count={Fields.Length}")]
    public class PrimaryKey : ICloneable
    {
        public PrimaryKey(string tableName, string keyName, string[] fields)
        {
            TableName = tableName;
            KeyName = keyName;
            Fields = fields;
        }

        /// <summary>Имя таблицы.</summary>
        public string TableName { get; }

        /// <summary>Имя первичного ключа (констрейнта).</summary>
        public string KeyName { get; }

        /// <summary>Список полей в первичном ключе.</summary>
        public string[] Fields { get; }

        #region ICloneable Implementation

        public object Clone()
        {
            // The helper result is cast with "as", so a result that isn't a string array becomes a
            // null Fields.
            return new PrimaryKey(this.TableName, this.KeyName, CloneHelper.Clone(this.Fields, false) as string[]);
        }

        #endregion
        
        #region Overrides

        public override string ToString()
        {
            // Reads Fields.Length directly, so Fields must not be null here.
            return $"PrimaryKey: Table={this.TableName}; Key={this.KeyName}; Fields count={this.Fields.Length}";
        }

        #endregion
    }
}
