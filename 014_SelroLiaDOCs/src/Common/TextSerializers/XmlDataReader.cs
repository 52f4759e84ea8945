/*
 * Reads XML forward-only through one XmlReader, moving it only as the calls ask. A start call
 * (ReadStartObject, ReadStartElement or ReadStartArray) checks the current element's local name,
 * copies its attributes into a list, pushes whether it is empty and its depth, and steps into its
 * content. ReadEndElement pops that entry and moves past the matching end tag, so each successful
 * start needs one end call, in nested order. The typed value, element and array readers take their
 * text from ReadStringValue or ReadOuterText and convert it in ParseCore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SelroLia.DOCs.Common.TextSerializers
{
	/// <summary>
	/// The XML form of TextDataReader, the counterpart of XmlDataWriter: objects, arrays and
	/// elements are XML elements, values their text, an outer value a "Value" element. Values are
	/// parsed as the writer writes them (invariant numbers, round-trip dates, "c" time spans); text
	/// that does not parse gives the type's default, as the attribute readers do. Attributes of an
	/// object are read in the callback of ReadStartObject or after it, until the next object starts.
	/// </summary>
	public class XmlDataReader : TextDataReader
	{
		/// <summary>
		/// The XmlReader is created with CloseInput, so closing or disposing this reader also
		/// closes the input stream.
		/// </summary>
		private readonly XmlReader _reader;
		// Started elements: whether each was empty (<a/>, nothing to close) and its depth.
		private readonly Stack<(bool IsEmpty, int Depth)> _elements = new Stack<(bool IsEmpty, int Depth)>();
		/// <summary>
		/// The attributes of the most recently started element, in document order, keyed by local
		/// name. The list is replaced at every start, so an outer object's attributes are gone once
		/// a nested element starts.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();
		/// <summary>
		/// Position for ReadNextAttributeName; it is reset to 0 each time attributes are captured.
		/// </summary>
		private int _nextAttribute;

		public XmlDataReader(Stream input)
			: base(input)
		{
			// Whitespace, comments and processing instructions are dropped by the XmlReader
			// itself. With CheckCharacters off, characters outside XML's allowed range do not
			// raise an exception.
			_reader = XmlReader.Create(input, new XmlReaderSettings
			{
				IgnoreWhitespace = true,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				CheckCharacters = false,
				CloseInput = true,
			});
		}

		public override bool IsXml => true;

		public override bool IsJson => false;

		/// <summary>
		/// MoveToContent also performs the first Read of a fresh XmlReader, so this check works
		/// before any start call.
		/// </summary>
		public override bool IsElement => MoveToContent() == XmlNodeType.Element;

		/// <summary>
		/// Unlike GetNextName, this also gives the name while on an end tag; it is null on text or
		/// at the end of input.
		/// </summary>
		public override string GetName() => MoveToContent() == XmlNodeType.Element || _reader.NodeType == XmlNodeType.EndElement ? _reader.LocalName : null;

		/// <summary>
		/// The name of the next element; the reader stays on it.
		/// </summary>
		public override string GetNextName() => MoveToContent() == XmlNodeType.Element ? _reader.LocalName : null;

		/// <summary>
		/// Moves one raw node without touching the element stack, so a start or end tag passed this
		/// way is not paired by ReadEndElement.
		/// </summary>
		public override void Read() => _reader.Read();

		/// <summary>
		/// Only positions on the root element; the root itself is entered later by a start call.
		/// </summary>
		public override void ReadStartDocument() => MoveToContent();

		public override bool ReadStartArray(string name) => ReadStartElement(name);

		public override void ReadEndArray() => ReadEndElement();

		public override bool ReadStartObject(string name) => ReadStartObject(name, null);

		/// <summary>
		/// The order matters. Attributes are captured while the XmlReader is still on the start
		/// tag. The callback then runs, so ReadStringAttribute sees this object's attributes. Only
		/// then does Start move inside. A callback that moved the reader would make Start record
		/// some other node.
		/// </summary>
		public override bool ReadStartObject(string name, Action readAttrubutes)
		{
			if (!IsObjectCore(name))
				return false;

			CaptureAttributes();
			readAttrubutes?.Invoke();
			Start();
			return true;
		}

		/// <summary>
		/// In XML a forced object is started exactly like a plain one.
		/// </summary>
		public override bool ReadForcedStartObject(string name) => ReadStartObject(name, null);

		public override bool ReadForcedStartObject(string name, Action readAttrubutes) => ReadStartObject(name, readAttrubutes);

		public override string ReadForcedStartObjectName()
		{
			// Whatever element comes next is started, whatever its name. This returns null on an
			// end tag, on text or at the end of input.
			string name = GetNextName();
			return name != null && ReadStartObject(name) ? name : null;
		}

		public override void ReadEndObject() => ReadEndElement();

		public override bool IsObject(string name) => IsObjectCore(name);

		/// <summary>
		/// Arrays start through this too, so an array is just an element whose children are read as
		/// outer values.
		/// </summary>
		public override bool ReadStartElement(string name)
		{
			if (!IsObjectCore(name))
				return false;

			CaptureAttributes();
			Start();
			return true;
		}

		/// <summary>
		/// Names are compared by local name only, so namespace prefixes play no part here or in
		/// IsObjectCore.
		/// </summary>
		public override bool IsEndElement(string name) => MoveToContent() == XmlNodeType.EndElement && _reader.LocalName == name;

		/// <summary>
		/// Closes the last started element; content of it not read yet is skipped.
		/// </summary>
		public override void ReadEndElement()
		{
			// An end call with nothing started throws rather than reading past the parent's end.
			if (_elements.Count == 0)
				throw new InvalidOperationException("No element is open.");

			var (isEmpty, depth) = _elements.Pop();
			// XmlReader reports no EndElement for <a/>, and Start's Read already moved past it, so
			// there is nothing left to consume.
			if (isEmpty)
				return;

			// Skips the unread content up to the end tag at the recorded depth. Nested elements
			// are skipped whole, so their deeper end tags never match. For example, after starting
			// <a> at depth 1 with <b><c/></b> unread, Skip jumps over b and the loop stops on
			// </a>. The EOF test ends the loop on truncated input.
			while (!_reader.EOF && !(MoveToContent() == XmlNodeType.EndElement && _reader.Depth == depth))
			{
				if (_reader.NodeType == XmlNodeType.Element)
					_reader.Skip();
				else
					_reader.Read();
			}

			// Consumes the end tag itself, which leaves the reader on the next sibling or on the
			// parent's end tag.
			_reader.Read();
		}

		/// <summary>
		/// The next element through the type's registered XmlSerializer.
		/// </summary>
		public override T Deserialize<T>()
		{
			// The result is discarded; the call only makes whatever GetSerializer<T> prepares for
			// T happen before deserializing.
			XmlDataWriter.GetSerializer<T>();
			MoveToContent();
			// The serializer consumes the element from the XmlReader directly and pushes nothing
			// on _elements, so no ReadEndElement follows.
			return XmlSerializeAction<T>.Instance.Deserialize(_reader);
		}

		public override void Skip()
		{
			// When the reader is on a start tag, XmlReader.Skip passes the whole element with its
			// descendants; the element stack is left as it is.
			MoveToContent();
			_reader.Skip();
		}

		public override void Close() => _reader.Close();

		public override void Dispose()
		{
			_reader.Dispose();
			base.Dispose();
		}

		public override string ReadStringValue()
		{
			// Only a text-like node is consumed. On a child element, an end tag or the end of
			// input nothing is read and "" comes back, so <Name/> and <Name><x/></Name> both give
			// "".
			switch (MoveToContent())
			{
				case XmlNodeType.Text:
				case XmlNodeType.CDATA:
				case XmlNodeType.SignificantWhitespace:
					string text = _reader.Value;
					_reader.Read();
					return text;
				default:
					// An empty element or one without text.
					return string.Empty;
			}
		}

		/// <summary>
		/// The attributes of the last started object, one by one; null after the last.
		/// </summary>
		public override string ReadNextAttributeName()
		{
			// The post-increment returns each name once, in document order; the values are fetched
			// separately with ReadStringAttribute.
			return _nextAttribute < _attributes.Count ? _attributes[_nextAttribute++].Key : null;
		}

		/// <summary>
		/// An attribute of the last started object (in the callback of ReadStartObject: of the
		/// object being started); null when it has none of that name.
		/// </summary>
		public override string ReadStringAttribute(string name)
		{
			// A linear search in which the first match wins. Since prefixes are dropped, a:x and
			// b:x both appear as "x". A null result lets callers tell a missing attribute from an
			// empty one.
			foreach (var attribute in _attributes)
			{
				if (attribute.Key == name)
					return attribute.Value;
			}

			return null;
		}

		public override T ReadElement<T>(string name, T defaultValue)
		{
			// A missing element (the next one has another name) or empty text gives defaultValue.
			// Enums parse case-insensitively, by name or number, and fall back to defaultValue.
			// Other types go through Parse, where unparseable text gives default(T), not
			// defaultValue: ReadElement("Count", 5) over <Count>x</Count> returns 0.
			string text = ReadElementText(name);
			if (string.IsNullOrEmpty(text))
				return defaultValue;

			if (typeof(T).IsEnum)
				return Enum.TryParse(text, true, out T value) ? value : defaultValue;

			return Parse<T>(text);
		}

		/// <summary>
		/// Value readers convert the text at the current position inside an element that the caller
		/// has started and will end. Text that does not parse gives the type's default.
		/// </summary>
		public override bool ReadBoolValue() => Parse<bool>(ReadStringValue());
		public override char ReadCharValue() => Parse<char>(ReadStringValue());
		public override sbyte ReadSByteValue() => Parse<sbyte>(ReadStringValue());
		public override byte ReadByteValue() => Parse<byte>(ReadStringValue());
		public override short ReadShortValue() => Parse<short>(ReadStringValue());
		public override ushort ReadUShortValue() => Parse<ushort>(ReadStringValue());
		public override int ReadIntValue() => Parse<int>(ReadStringValue());
		public override uint ReadUIntValue() => Parse<uint>(ReadStringValue());
		public override long ReadLongValue() => Parse<long>(ReadStringValue());
		public override ulong ReadULongValue() => Parse<ulong>(ReadStringValue());
		public override float ReadFloatValue() => Parse<float>(ReadStringValue());
		public override double ReadDoubleValue() => Parse<double>(ReadStringValue());
		public override decimal ReadDecimalValue() => Parse<decimal>(ReadStringValue());
		public override Guid ReadGuidValue() => Parse<Guid>(ReadStringValue());
		public override DateTime ReadDateTimeValue() => Parse<DateTime>(ReadStringValue());
		public override TimeSpan ReadTimeSpanValue() => Parse<TimeSpan>(ReadStringValue());
		/// <summary>
		/// Outer value readers start whichever element comes next, whatever its name, read its text
		/// and end it. On an end tag they return the default: ReadIntOuterValue there gives 0.
		/// </summary>
		public override bool ReadBoolOuterValue() => Parse<bool>(ReadOuterText());
		public override char ReadCharOuterValue() => Parse<char>(ReadOuterText());
		public override sbyte ReadSByteOuterValue() => Parse<sbyte>(ReadOuterText());
		public override byte ReadByteOuterValue() => Parse<byte>(ReadOuterText());
		public override short ReadShortOuterValue() => Parse<short>(ReadOuterText());
		public override ushort ReadUShortOuterValue() => Parse<ushort>(ReadOuterText());
		public override int ReadIntOuterValue() => Parse<int>(ReadOuterText());
		public override uint ReadUIntOuterValue() => Parse<uint>(ReadOuterText());
		public override long ReadLongOuterValue() => Parse<long>(ReadOuterText());
		public override ulong ReadULongOuterValue() => Parse<ulong>(ReadOuterText());
		public override float ReadFloatOuterValue() => Parse<float>(ReadOuterText());
		public override double ReadDoubleOuterValue() => Parse<double>(ReadOuterText());
		public override decimal ReadDecimalOuterValue() => Parse<decimal>(ReadOuterText());
		public override string ReadStringOuterValue() => Parse<string>(ReadOuterText());
		public override Guid ReadGuidOuterValue() => Parse<Guid>(ReadOuterText());
		public override DateTime ReadDateTimeOuterValue() => Parse<DateTime>(ReadOuterText());
		public override TimeSpan ReadTimeSpanOuterValue() => Parse<TimeSpan>(ReadOuterText());
		public override void ReadArray(string name, ICollection<bool> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<char> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<sbyte> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<byte> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<short> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<ushort> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<int> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<uint> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<long> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<ulong> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<float> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<double> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<decimal> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<string> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<Guid> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<DateTime> values) => ReadArrayCore(name, values);
		public override void ReadArray(string name, ICollection<TimeSpan> values) => ReadArrayCore(name, values);
		/// <summary>
		/// Element readers need the next element to have this name; otherwise the reader does not
		/// move and the type's default comes back (0, false, Guid.Empty).
		/// </summary>
		public override bool ReadBoolElement(string name) => Parse<bool>(ReadElementText(name));
		/// <summary>
		/// A missing element or empty text gives null, but unparseable text gives the default
		/// through Parse: &lt;Age&gt;abc&lt;/Age&gt; yields 0, not null.
		/// </summary>
		public override bool? ReadNullableBoolElement(string name) => ReadNullableElementCore<bool>(name);
		public override char ReadCharElement(string name) => Parse<char>(ReadElementText(name));
		public override char? ReadNullableCharElement(string name) => ReadNullableElementCore<char>(name);
		public override sbyte ReadSByteElement(string name) => Parse<sbyte>(ReadElementText(name));
		public override sbyte? ReadNullableSByteElement(string name) => ReadNullableElementCore<sbyte>(name);
		public override byte ReadByteElement(string name) => Parse<byte>(ReadElementText(name));
		public override byte? ReadNullableByteElement(string name) => ReadNullableElementCore<byte>(name);
		public override short ReadShortElement(string name) => Parse<short>(ReadElementText(name));
		public override short? ReadNullableShortElement(string name) => ReadNullableElementCore<short>(name);
		public override ushort ReadUShortElement(string name) => Parse<ushort>(ReadElementText(name));
		public override ushort? ReadNullableUShortElement(string name) => ReadNullableElementCore<ushort>(name);
		public override int ReadIntElement(string name) => Parse<int>(ReadElementText(name));
		public override int? ReadNullableIntElement(string name) => ReadNullableElementCore<int>(name);
		public override uint ReadUIntElement(string name) => Parse<uint>(ReadElementText(name));
		public override uint? ReadNullableUIntElement(string name) => ReadNullableElementCore<uint>(name);
		public override long ReadLongElement(string name) => Parse<long>(ReadElementText(name));
		public override long? ReadNullableLongElement(string name) => ReadNullableElementCore<long>(name);
		public override ulong ReadULongElement(string name) => Parse<ulong>(ReadElementText(name));
		public override ulong? ReadNullableULongElement(string name) => ReadNullableElementCore<ulong>(name);
		public override float ReadFloatElement(string name) => Parse<float>(ReadElementText(name));
		public override float? ReadNullableFloatElement(string name) => ReadNullableElementCore<float>(name);
		public override double ReadDoubleElement(string name) => Parse<double>(ReadElementText(name));
		public override double? ReadNullableDoubleElement(string name) => ReadNullableElementCore<double>(name);
		public override decimal ReadDecimalElement(string name) => Parse<decimal>(ReadElementText(name));
		public override decimal? ReadNullableDecimalElement(string name) => ReadNullableElementCore<decimal>(name);
		/// <summary>
		/// A missing element gives null; &lt;Name/&gt; gives "", because ReadStringValue returns ""
		/// for an element with no text.
		/// </summary>
		public override string ReadStringElement(string name) => Parse<string>(ReadElementText(name));
		public override Guid ReadGuidElement(string name) => Parse<Guid>(ReadElementText(name));
		public override Guid? ReadNullableGuidElement(string name) => ReadNullableElementCore<Guid>(name);
		public override DateTime ReadDateTimeElement(string name) => Parse<DateTime>(ReadElementText(name));
		public override DateTime? ReadNullableDateTimeElement(string name) => ReadNullableElementCore<DateTime>(name);
		public override TimeSpan ReadTimeSpanElement(string name) => Parse<TimeSpan>(ReadElementText(name));
		public override TimeSpan? ReadNullableTimeSpanElement(string name) => ReadNullableElementCore<TimeSpan>(name);

		private XmlNodeType MoveToContent()
		{
			// A fresh XmlReader sits before the first node, so the first call to this method
			// starts reading.
			if (_reader.ReadState == ReadState.Initial)
				_reader.Read();

			// Steps over nodes that carry no data. If the reader stands on an attribute, it
			// returns to the owning element.
			while (!_reader.EOF && (_reader.NodeType == XmlNodeType.XmlDeclaration || _reader.NodeType == XmlNodeType.Comment
				|| _reader.NodeType == XmlNodeType.Whitespace || _reader.NodeType == XmlNodeType.ProcessingInstruction
				|| _reader.NodeType == XmlNodeType.DocumentType || _reader.NodeType == XmlNodeType.Attribute))
			{
				if (_reader.NodeType == XmlNodeType.Attribute)
					_reader.MoveToElement();
				else
					_reader.Read();
			}

			// None at the end of input lets callers compare node types without testing EOF
			// themselves.
			return _reader.EOF ? XmlNodeType.None : _reader.NodeType;
		}

		/// <summary>
		/// A null name matches any element.
		/// </summary>
		private bool IsObjectCore(string name) => MoveToContent() == XmlNodeType.Element && (name == null || _reader.LocalName == name);

		private void CaptureAttributes()
		{
			_attributes.Clear();
			_nextAttribute = 0;
			// This must run while the XmlReader is on the start tag. MoveToElement puts it back
			// there, so Start reads the same element's IsEmptyElement and Depth. An element with
			// no attributes still leaves the list cleared.
			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					_attributes.Add(new KeyValuePair<string, string>(_reader.LocalName, _reader.Value));
				}
				while (_reader.MoveToNextAttribute());

				_reader.MoveToElement();
			}
		}

		private void Start()
		{
			// Both values must be taken before Read leaves the start tag. Afterwards the reader is
			// on the first child or text, or, for <a/>, on whatever follows.
			_elements.Push((_reader.IsEmptyElement, _reader.Depth));
			_reader.Read();
		}

		private string ReadOuterText()
		{
			string name = GetNextName();
			// A null result (no element next) becomes the default in Parse.
			if (name == null || !ReadStartElement(name))
				return null;

			string text = ReadStringValue();
			ReadEndElement();
			return text;
		}

		/// <summary>
		/// The text of the element with this name, or null when the next element is another.
		/// </summary>
		private string ReadElementText(string name)
		{
			// The reader stays put when the name differs, so the caller can try another name.
			if (!ReadStartElement(name))
				return null;

			string text = ReadStringValue();
			ReadEndElement();
			return text;
		}

		private T? ReadNullableElementCore<T>(string name)
			where T : struct
		{
			string text = ReadElementText(name);
			// Empty text maps to null; any other text goes through Parse.
			return string.IsNullOrEmpty(text) ? default(T?) : Parse<T>(text);
		}

		private void ReadArrayCore<T>(string name, ICollection<T> values)
		{
			// When no element of that name comes next, the collection is left untouched.
			if (!ReadStartArray(name))
				return;

			// Children are read until the next node is not an element, each through ReadOuterText,
			// so their names are not checked. For example,
			// <Ids><Value>1</Value><Value>x</Value></Ids> adds 1 and then 0 to an int collection.
			while (IsElement)
				values.Add(Parse<T>(ReadOuterText()));

			ReadEndArray();
		}

		private static T Parse<T>(string text)
		{
			object value = ParseCore(typeof(T), text);
			// A null from ParseCore (missing, empty or unparseable text) becomes default(T): 0,
			// false, or null for string.
			return value == null ? default : (T)value;
		}

		private static object ParseCore(Type type, string text)
		{
			// A string comes back unchanged, including null, so the string readers never see a
			// default substituted.
			if (type == typeof(string))
				return text;
			if (string.IsNullOrEmpty(text))
				return null;

			// NumberStyles.Number with invariant info allows surrounding whitespace, a leading
			// sign, "," as a thousands separator and "." as the decimal point. So "1,000" parses
			// to 1000 and "1.0" to 1 for an int, while "1.5" fails.
			var number = NumberStyles.Number;
			var info = NumberFormatInfo.InvariantInfo;
			switch (Type.GetTypeCode(type))
			{
				// bool.TryParse ignores case, so "True" also works; char needs exactly one
				// character.
				case TypeCode.Boolean: return bool.TryParse(text, out var b) ? b : (object)null;
				case TypeCode.Char: return char.TryParse(text, out var c) ? c : (object)null;
				case TypeCode.SByte: return sbyte.TryParse(text, number, info, out var sb) ? sb : (object)null;
				case TypeCode.Byte: return byte.TryParse(text, number, info, out var by) ? by : (object)null;
				case TypeCode.Int16: return short.TryParse(text, number, info, out var s) ? s : (object)null;
				case TypeCode.UInt16: return ushort.TryParse(text, number, info, out var us) ? us : (object)null;
				case TypeCode.Int32: return int.TryParse(text, number, info, out var i) ? i : (object)null;
				case TypeCode.UInt32: return uint.TryParse(text, number, info, out var ui) ? ui : (object)null;
				case TypeCode.Int64: return long.TryParse(text, number, info, out var l) ? l : (object)null;
				case TypeCode.UInt64: return ulong.TryParse(text, number, info, out var ul) ? ul : (object)null;
				case TypeCode.Single: return float.TryParse(text, NumberStyles.Float, info, out var f) ? f : (object)null;
				case TypeCode.Double: return double.TryParse(text, NumberStyles.Float, info, out var d) ? d : (object)null;
				case TypeCode.Decimal: return decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, info, out var m) ? m : (object)null;
				// RoundtripKind keeps the kind written in "o" text: a trailing Z gives a Utc
				// value, and no zone gives Unspecified.
				case TypeCode.DateTime: return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt) ? dt : (object)null;
			}

			// Guid.TryParse accepts the usual Guid forms, not just the hyphenated one the writer
			// uses.
			if (type == typeof(Guid))
				return Guid.TryParse(text, out var g) ? g : (object)null;
			if (type == typeof(TimeSpan))
				return TimeSpan.TryParseExact(text, "c", CultureInfo.InvariantCulture, out var ts) || TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out ts) ? ts : (object)null;

			// This is reached only with non-empty text. Any type not listed above, such as byte[]
			// or a Nullable<T>, throws here; the nullable element readers avoid it by parsing the
			// underlying T.
			throw new NotSupportedException($"Values of type {type.FullName} are not read from text.");
		}
	}
}
