using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Соответствие типов <see cref="DataTypes"/> типам поставщика <typeparamref name="TDbType"/>
	/// и их именам в SQL; таблицы соответствия заполняет поставщик.
	/// </summary>
	internal abstract class DataTypesConverter<TDbType> : DataTypesConverter
	{
		protected Dictionary<TDbType, string> _typeNames;
		protected Dictionary<string, TDbType> _nameTypes;
		protected Dictionary<DataTypes, TDbType> _types;
		protected Dictionary<TDbType, DataTypes> _dbTypes;
		protected Dictionary<TDbType, int> _maxSizes;
		protected Dictionary<TDbType, Action<StringBuilder, TDbType, int, int>> _appendTypeOptions;

		public TDbType GetDbType(DataTypes type)
		{
			if (_types.TryGetValue(type, out var dbType))
				return dbType;

			throw new NotSupportedException($"Data type {type} is not supported");
		}

		public TDbType GetDbType(string typeName)
		{
			if (typeName != null && _nameTypes.TryGetValue(typeName, out var dbType))
				return dbType;

			throw new NotSupportedException($"Database type '{typeName}' is not supported");
		}

		public DataTypes GetType(TDbType dbType)
		{
			return _dbTypes.TryGetValue(dbType, out var type) ? type : DataTypes.Unknown;
		}

		public string GetDbTypeName(TDbType dbType)
		{
			if (_typeNames.TryGetValue(dbType, out var name))
				return name;

			throw new NotSupportedException($"Database type {dbType} is not supported");
		}

		/// <summary>
		/// Наибольший размер значения типа поставщика; -1 - без ограничения.
		/// </summary>
		public int GetMaxSize(TDbType dbType)
		{
			return _maxSizes != null && _maxSizes.TryGetValue(dbType, out var size) ? size : -1;
		}

		/// <summary>
		/// Размер и точность после имени типа (например "(50)" или "(18, 4)"), если тип их принимает.
		/// </summary>
		public void AppendTypeOptions(StringBuilder builder, TDbType dbType, int size, int precision)
		{
			if (_appendTypeOptions != null && _appendTypeOptions.TryGetValue(dbType, out var append))
				append(builder, dbType, size, precision);
		}

		/// <summary>
		/// The type as a schema collection gives it: the provider's type, or its name (PostgreSQL's
		/// and SQL Server's DATA_TYPE column).
		/// </summary>
		public override DataTypes GetType(object dbType) => dbType is string name ? GetType(name) : GetType((TDbType)dbType);

		public override DataTypes GetType(string stringDbType)
		{
			return stringDbType != null && _nameTypes.TryGetValue(stringDbType, out var dbType) ? GetType(dbType) : DataTypes.Unknown;
		}

		/// <summary>
		/// A type name the provider's table does not know is kept as the server gives it.
		/// </summary>
		public override string GetDbTypeName(object dbType)
		{
			if (dbType is string name)
				return _nameTypes.TryGetValue(name, out var type) ? GetDbTypeName(type) : name;

			return GetDbTypeName((TDbType)dbType);
		}

		public override string GetDbTypeName(string stringDbType) => GetDbTypeName(GetDbType(stringDbType));

		public override string GetDbTypeName(DataTypes type) => GetDbTypeName(GetDbType(type));

		public override int GetMaxSize(DataTypes type) => GetMaxSize(GetDbType(type));
	}
}
