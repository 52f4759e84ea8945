/*
 * Handles Oracle values: parameters are named with the ":p" prefix, and typing, escaping, sizing
 * and parameter creation are delegated to OracleExtensions. Empty strings are replaced by a
 * one-character placeholder, with ToEmptyString and FromEmptyString converting in each direction.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Oracle
{
	internal sealed class OracleValuesManager : DatabaseValuesManager
	{
		public const string EmptyString = "\x1";
		/// <summary>
		/// ValueForEmptyString is the placeholder written as a quoted SQL literal.
		/// </summary>
		public const string ValueForEmptyString = "'\x1'";
		public const string EmptyBlob = "EMPTY_BLOB()";

		public override string DbParameterNamePrefix => ":p";
		public override string EmptyStringValue => ValueForEmptyString;
		public override string BasicEmptyStringValue => EmptyString;

		public OracleValuesManager(DatabaseGateway databaseGateway)
			: base(databaseGateway)
		{
		}

		/// <summary>
		/// The default value is first rewritten by the Oracle helper using the gateway's system
		/// functions, then passed through the base conversion.
		/// </summary>
		public override string ConvertDefaultValue(SelroLia.DOCs.Data.ParameterTypeId type, string defaultValue)
		{
			defaultValue = OracleExtensions.PrepareDefaultValue(DatabaseGateway.SystemFunctions, type, defaultValue);

			return base.ConvertDefaultValue(type, defaultValue);
		}

		/// <summary>
		/// Only name, type, size, value and nullability reach the helper; realType, encrypted and
		/// typeName are not passed on.
		/// </summary>
		protected internal override DbParameter CreateParameter(string parameterName, ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted, string typeName = "")
		{
			return OracleExtensions.CreateParameter(parameterName, type, maxSize, value, nullable);
		}

		public override EscapedValue Escape(object value)
		{
			return OracleExtensions.Escape(value);
		}

		public override string GetDbType(ParameterTypeId type, int size)
		{
			return OracleExtensions.GetDbType(type, size);
		}

		public override int GetMaxSize(ParameterTypeId type)
		{
			return OracleExtensions.GetMaxSize(type);
		}

		public override ParameterTypeId GetValueParameterTypeID(object value)
		{
			return OracleExtensions.GetValueParameterTypeID(value);
		}

		public override bool IsParameterRequired(ParameterTypeId type)
		{
			return OracleExtensions.IsParameterRequired(type);
		}

		/// <summary>
		/// A null or empty default is escaped as the placeholder instead of as an empty string.
		/// </summary>
		protected override EscapedValue EscapeDefaultStringValue(string s)
		{
			return Escape(string.IsNullOrEmpty(s) ? EmptyString : s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static string ToEmptyString(string str)
		{
			return string.IsNullOrEmpty(str) ? EmptyString : str;
		}

		/// <summary>
		/// Reverses ToEmptyString: the placeholder, null and "" all come back as "".
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static string FromEmptyString(string str)
		{
			return string.IsNullOrEmpty(str) || str == EmptyString ? string.Empty : str;
		}
	}
}
