using System.Diagnostics;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Addition info about parameter for logging.
	/// </summary>
	/// <remarks>
	/// Includes db table and field names and default value.
	/// </remarks>
	[DebuggerDisplay("Id={" + nameof(Id)  + "}; Name = {" + nameof(Name) + "}; Table = {" + nameof(TableName) + "}; Field = {" + nameof(FieldName) + "}")]
	internal sealed class LogParameter
	{
		public int Id { get; }

		public string Name { get; }

		public ParameterTypeId ParameterType { get; }

		/// <summary>
		/// DefaultValue that is set in object parameter properties.
		/// </summary>
		public string ParameterDefaultValue { get; }

		/// <summary>
		/// TypeDefaultValue of parameter type.
		/// </summary>
		/// <remarks>
		/// Parameter TypeDefaultValue is the same by default (i.g. 0 or empty) - these values should not be logged.
		/// </remarks>
		public string ParameterTypeDefaultValue => ParameterTypeInfo.GetDefaultValue(ParameterType);

		/// <summary>
		/// Table and field are settable and name where the value is stored. The table is the one of
		/// the group the parameter came from.
		/// </summary>
		public string TableName { get; set; }

		public string FieldName { get; set; }


		/// <summary>
		/// Copies the parameter's settings at construction time; later changes to the ParameterInfo
		/// do not reach this object.
		/// </summary>
		public LogParameter(ParameterInfo parameter, string tableName)
		{
			Id = parameter.Key.Id;
			Name = parameter.Caption;
			ParameterType = parameter.ParameterType;
			ParameterDefaultValue = parameter.DefaultValue;

			TableName = tableName;
			FieldName = parameter.FieldName;
		}
	}
}
