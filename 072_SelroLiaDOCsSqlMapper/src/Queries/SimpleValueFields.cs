/*
 * Fixed-type named values that each become SQL text through GetEscapedString, either directly
 * (NULL or a pre-escaped string) or by passing the value, database and context to
 * ParameterProcessing.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries {
	internal sealed class NullValueField : ValueField {
		public NullValueField(string name) : base(name) {
		}

		/// <summary>
		/// The literal is the same for every database and context, and both arguments are ignored.
		/// </summary>
		internal override string GetEscapedString(Database database, SqlContext context) => "NULL";
	}

	internal sealed class RawValueField : ValueField {
		private readonly string _escapedValue;

		public RawValueField(string name, string escapedValue) : base(name) {
			// Stored and later returned verbatim, so the caller must supply text already escaped
			// for the target database.
			_escapedValue = escapedValue;
		}

		internal override string GetEscapedString(Database database, SqlContext context) => _escapedValue;
	}

	internal sealed class BoolValueField : ValueField {
		public BoolValueField(string name, bool value) : base(name) {
			Value = value;
		}

		public bool Value { get; }

		/// <summary>
		/// Rendering is left to ParameterProcessing, which receives the database and context along
		/// with the value.
		/// </summary>
		internal override string GetEscapedString(Database database, SqlContext context) => ParameterProcessing.ConstructBool(database, context, Value);
	}

	internal sealed class NullableBoolValueField : ValueField {
		public NullableBoolValueField(string name, bool? value) : base(name) {
			Value = value;
		}

		public bool? Value { get; }

		/// <summary>
		/// A null Value is passed through as is, leaving its SQL form to ConstructNullableBool.
		/// </summary>
		internal override string GetEscapedString(Database database, SqlContext context) => ParameterProcessing.ConstructNullableBool(database, context, Value);
	}

	internal sealed class ByteValueField : ValueField {
		public ByteValueField(string name, byte value) : base(name) {
			Value = value;
		}

		public byte Value { get; }

		internal override string GetEscapedString(Database database, SqlContext context) => ParameterProcessing.ConstructByte(database, context, Value);
	}

	internal sealed class NullableByteValueField : ValueField {
		public NullableByteValueField(string name, byte? value) : base(name) {
			Value = value;
		}

		public byte? Value { get; }

		internal override string GetEscapedString(Database database, SqlContext context) => ParameterProcessing.ConstructNullableByte(database, context, Value);
	}
}
