/*
 * Keeps the set of legacy error detail types that the data contract serializer may meet. The
 * KnownType attribute points the serializer at GetKnownTypes, which hands back a copy of a shared
 * set. That set starts with the string and string-array details and grows through Register.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Errors
{
	/// <summary>
	/// Error detail in the older format (ServiceErrorLegacy). Like ErrorData, its subclasses become
	/// known to the data contract serializer through Register.
	/// </summary>
	[DataContract]
	[KnownType(nameof(GetKnownTypes))]
	public abstract class ErrorDataLegacy
	{
		private static readonly HashSet<Type> _knownTypes = new HashSet<Type>
		{
			typeof(StringErrorDataLegacy),
			typeof(StringArrayErrorDataLegacy)
		};

		public static void Register<TType>()
			where TType : ErrorDataLegacy
		{
			Type type = typeof(TType);
			// The abstract base itself is skipped, and registering a type twice leaves the set
			// unchanged.
			if (type == typeof(ErrorDataLegacy))
				return;

			lock (_knownTypes)
				_knownTypes.Add(type);
		}

		private static IEnumerable<Type> GetKnownTypes()
		{
			// A copy is returned so that later Register calls do not change a list the serializer
			// is reading.
			lock (_knownTypes)
				return new List<Type>(_knownTypes);
		}
	}

	[DataContract]
	public class StringErrorDataLegacy : ErrorDataLegacy
	{
		public StringErrorDataLegacy()
		{
		}

		public StringErrorDataLegacy(string value)
		{
			Value = value;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Value { get; set; }

		public override string ToString() => Value;
	}

	[DataContract]
	public class StringArrayErrorDataLegacy : ErrorDataLegacy
	{
		public StringArrayErrorDataLegacy()
		{
		}

		public StringArrayErrorDataLegacy(string[] values)
		{
			Values = values;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string[] Values { get; set; }

		/// <summary>
		/// Null Values gives null, and an empty array gives an empty string.
		/// </summary>
		public override string ToString() => Values == null ? null : String.Join(", ", Values);
	}
}
