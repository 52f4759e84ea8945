/*
 * Converts values into EscapedValue results through ValuesToEscapedConverter, passing this manager
 * to it, and holds the DbParameter list that a query builds up. The typed Escape overloads choose
 * a ParameterTypeId, nullability and size, then pass them to the full Escape overloads.
 * AddParametersFromQuery merges another query's parameters by name. GetUnparameterizedQueryText
 * writes parameter values straight into the SQL text. The Parameters list can be replaced by one
 * supplied from outside, and HasParameters then reports false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Data;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database
{
	[SuppressMessage("Style", "IDE0079:Удалить ненужную подавление", Justification = "<Ожидание>")]
	[SuppressMessage("Style", "IDE1006:Стили именования", Justification = "<Ожидание>")]
	public class ParameterManager : DatabaseEntityNameCreator
	{
		internal const string BinaryParameterBanner = "<BINARY_DATA>";

		/// <summary>
		/// Created lazily by the Parameters getter, so it stays null until first read or
		/// assignment.
		/// </summary>
		private List<DbParameter> _parameters;
		/// <summary>
		/// Set when Parameters is given a different, non-null list, and HasParameters then returns
		/// false.
		/// </summary>
		private bool _externalParameters;

		public ParameterManager(DatabaseGateway database) : base(database)
		{ }

		public EscapedValue Escape(object value, ParameterTypeId type)
		{
			// Uses -1 as maxSize, the same type as the real type, and no encryption.
			return Escape(value, type, true, -1, type, false);
		}

		public EscapedValue Escape(object value, ParameterTypeId type, bool nullable)
		{
			return Escape(value, type, nullable, -1, type, false);
		}

		public EscapedValue Escape(object value, ParameterInfo info, bool encryptionEnabled = true, bool removeNullTerminator = false, bool forceAddParameter = false)
		{
			// The value is encrypted only when the ParameterInfo is marked Encrypted and
			// encryptionEnabled is also true.
			return Escape(value, info, info.ParameterType, info.Nullable, info.Length, info.RealParameterType, info.Encrypted && encryptionEnabled, removeNullTerminator, forceAddParameter);
		}

		public EscapedValue Escape(object value, SystemFields field)
		{
			return Escape(value, ParameterTypeInfo.GetParameterType(field));
		}

		public EscapedValue Escape(object value, ParameterInfo info, ParameterTypeId type, bool nullable, int maxSize, ParameterTypeId realType, bool encrypted,
			bool removeNullTerminator = false, bool forceAddParameter = false)
		{
			return ValuesToEscapedConverter.Escape(
				this,
				value,
				type,
				info,
				nullable,
				maxSize,
				realType,
				encrypted,
				encryptEmptyNotNullValue: false,
				removeNullTerminator,
				forceAddParameter);
		}

		public EscapedValue Escape(object value, ParameterTypeId type, bool nullable, int maxSize, ParameterTypeId realType, bool encrypted)
		{
			return ValuesToEscapedConverter.Escape(
				this,
				value,
				type,
				nullable,
				maxSize,
				realType,
				encrypted,
				false);
		}

		public EscapedValue Escape(int value)
		{
			return Escape(value, ParameterTypeId.Int);
		}

		public EscapedValue Escape(int value, bool nullable)
		{
			return Escape(value, ParameterTypeId.Int, nullable);
		}

		public EscapedValue Escape(long value)
		{
			return Escape(value, ParameterTypeId.BigInt);
		}

		public EscapedValue Escape(long value, bool nullable)
		{
			return Escape(value, ParameterTypeId.BigInt, nullable);
		}

		public EscapedValue Escape(double value)
		{
			return Escape(value, ParameterTypeId.Real);
		}

		public EscapedValue Escape(double value, bool nullable)
		{
			return Escape(value, ParameterTypeId.Real, nullable);
		}

		public EscapedValue Escape(decimal value)
		{
			return Escape(value, ParameterTypeId.Money);
		}

		public EscapedValue Escape(decimal value, bool nullable)
		{
			return Escape(value, ParameterTypeId.Money, nullable);
		}

		public EscapedValue Escape(Guid value)
		{
			return Escape(value, ParameterTypeId.UniqueIdentifier);
		}

		public EscapedValue Escape(Guid value, bool nullable)
		{
			return Escape(value, ParameterTypeId.UniqueIdentifier, nullable);
		}

		public EscapedValue Escape(string value)
		{
			// A null string becomes an empty, non-nullable value, so this overload never escapes a
			// string as null.
			return Escape(value ?? string.Empty, Database.DefaultStringType, false);
		}

		public EscapedValue Escape(string value, int maxSize)
		{
			// Unlike the other string overloads, this one always uses VarChar instead of
			// Database.DefaultStringType.
			return Escape(value ?? string.Empty, ParameterTypeId.VarChar, false, maxSize, ParameterTypeId.VarChar, false);
		}

		public EscapedValue Escape(string value, bool nullable)
		{
			return Escape(value ?? string.Empty, Database.DefaultStringType, nullable);
		}

		public EscapedValue Escape(DateTime value)
		{
			return Escape(value, ParameterTypeId.DateTime);
		}

		public EscapedValue Escape(byte[] value)
		{
			// The maximum size is the array length, and a null array gets size 1 and is marked
			// nullable.
			return Escape(value, ParameterTypeId.Binary, true, value != null ? value.Length : 1, ParameterTypeId.Binary, false);
		}

		public EscapedValue Escape(bool value)
		{
			return Escape(value, ParameterTypeId.Boolean, false);
		}

		public EscapedValue EscapeDateTimeWithOffsetInvariantCulture(object value, bool utcTime = true)
		{
			return ValuesToEscapedConverter.EscapeDateTimeWithOffsetInvariantCulture(this, value, utcTime);
		}

		public EscapedValue EscapeDateTimeAsIs(object value, ParameterTypeId parameterTypeId = ParameterTypeId.DateTime)
		{
			return ValuesToEscapedConverter.EscapeDateTimeAsIs(this, value, parameterTypeId);
		}

		protected DbParameter[] GetParametersSnapshot()
		{
			// Returns a copy of the list as an array, or null if the list was never created.
			return _parameters?.ToArray();
		}

		public bool HasParameters => _parameters != null && _parameters.Count > 0 && !_externalParameters;

		public List<DbParameter> Parameters
		{
			get => _parameters ?? (_parameters = new List<DbParameter>(64));
			set
			{
				// Assigning the current list or null sets the flag back to false, so HasParameters
				// counts the list's parameters again.
				_externalParameters = !ReferenceEquals(_parameters, value) && value != null;
				_parameters = value;
			}
		}

		/// <summary>
		/// The strict comparison keeps room for one more. With MaxQueryParameters 100 and 98
		/// parameters, 100 &gt; 99 allows it, but with 99 parameters, 100 &gt; 100 refuses. Reading
		/// Parameters here also creates the list.
		/// </summary>
		public virtual bool CanAddParameter => Database.Features.MaxQueryParameters > Parameters.Count + 1 && !DisabledToAddParameters;

		public bool DisabledToAddParameters
		{
			get;
			set;
		}

		/// <summary>
		/// An override that returns true makes the unparameterized text put the null literal in
		/// place of every parameter.
		/// </summary>
		protected virtual bool NullifyParameters => false;
		public void AddParametersFromQuery(Query query)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			if (_parameters == null)
			{
				return;
			}

			// Names are copied before the loop, and ToDictionary throws if the current list
			// already has two parameters with the same name.
			Dictionary<string, object> queryParametersValuesCache = _parameters.ToDictionary(x => x.ParameterName, x => x.Value);
			foreach (var queryParameter in query.Parameters)
			{
				if (queryParameter == null)
					throw new InvalidOperationException("targetParameter");

				// A parameter whose name is new is added as the same object. If the name exists
				// and both values are non-null with different hash codes, this throws. Otherwise
				// the existing parameter stays, so an incoming value 5 for an existing value 5 is
				// ignored.
				if (!queryParametersValuesCache.TryGetValue(queryParameter.ParameterName, out var queryValueForThisKey))
					_parameters.Add(queryParameter);
				else if (queryValueForThisKey != null && queryParameter.Value != null && queryValueForThisKey.GetHashCode() != queryParameter.Value.GetHashCode())
					throw new InvalidOperationException(Strings.Texts.ErrorParametersWithEqualNamesHasDifferentValues);
			}
		}

		protected string GetUnparameterizedQueryText(string queryText)
		{
			return GetUnparameterizedQueryText(queryText, Database, Parameters, NullifyParameters);
		}

		internal static string GetUnparameterizedQueryText(string queryText, DatabaseGateway database, IEnumerable<DbParameter> parameters, bool nullifyParameters, bool skipBinary = true)
		{
			// Empty text or an empty parameter set returns the text unchanged.
			if (string.IsNullOrEmpty(queryText) || parameters.IsNullOrEmpty())
				return queryText;

			string result = queryText;
			UnparameterizeQueryText(ref result, database, parameters, nullifyParameters, skipBinary);

			return result;
		}

		private static void UnparameterizeQueryText(ref string queryText, DatabaseGateway database, IEnumerable<DbParameter> parameters, bool nullifyParameters, bool skipBinary = true)
		{
			// Fetched once, because every parameter uses it when nullifyParameters is set.
			string nullValue = database.ValuesManager.NullValueString;

			foreach (DbParameter parameter in parameters.OrderByDescending(p => p.ParameterName?.Length ?? 0))
			{
				// Table parameters are passed with their master parameter to ValuesManager, which
				// returns the rewritten text. The null and binary choices below are not applied to
				// them.
				if (parameter.DbType == DbType.Object && DbParameterHelper.IsTableParameter(parameter))
				{
					DbParameter parameterMaster = DbParameterHelper.FindTableParameter(parameters, parameter);
					queryText = database.ValuesManager.ObjectParameterToString(queryText, parameter, parameterMaster);

					continue;
				}

				string parameterValue;
				// The null literal takes precedence over the binary banner. Binary values are
				// inlined only when skipBinary is false, and all other values go through
				// database.Escape and are cast to string.
				if (nullifyParameters)
					parameterValue = nullValue;
				else if (skipBinary && (parameter.DbType == DbType.Binary))
					parameterValue = BinaryParameterBanner;
				else
					parameterValue = (string)database.Escape(parameter.Value);

				// Replace is plain text; longer names are replaced first, so a name that is the
				// prefix of another, like :p1 and :p10, does not replace part of the longer one.
				queryText = queryText.Replace(parameter.ParameterName, parameterValue);
			}
		}
	}
}
