/*
 * Describes one parameter for data logging. Its id, caption, type and own default value are fixed
 * when it is built from a ParameterInfo, while the table and field that store its value stay
 * settable.
 */
using System.Diagnostics;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [DebuggerDisplay("Id={Id}; Name = {Name}; Table = {TableName}; Field = {FieldName}")]
    public sealed class DataLogParameter
    {
        public int Id { get; }

        public string Name { get; }

        public ParameterTypeId ParameterType { get; }

        public string ParameterDefaultValue { get; }

        /// <summary>
        /// Recomputed on every read from ParameterType. ParameterDefaultValue, by contrast, is the
        /// parameter's own default captured at construction.
        /// </summary>
        public string ParameterTypeDefaultValue 
        {
            get
            {
                return ParameterTypeInfo.GetDefaultValue(this.ParameterType);
            }
        }

        public string TableName { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// The table name is passed separately; the ParameterInfo supplies only the field name.
        /// </summary>
        public DataLogParameter(ParameterInfo parameter, string tableName)
        {
            this.Id = parameter.Key.Id;
            this.Name = parameter.Caption;
            this.ParameterType = parameter.ParameterType;
            this.ParameterDefaultValue = parameter.DefaultValue;

            this.TableName = tableName;
            this.FieldName = parameter.FieldName;
        }
    }
}
