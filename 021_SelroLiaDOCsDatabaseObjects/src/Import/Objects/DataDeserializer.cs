/*
 * Reads typed parameters and grouped integer links from a TextDataReader that may be in JSON or
 * another text form. Each method opens a named array and reads elements while the reader reports
 * one. It then closes the array. If ReadStartArray returns false, the method returns an empty list
 * without reading further. Parameters are built from a type-name table and then fill themselves
 * from the reader. Link groups collect object IDs under a GroupId read from an attribute.
 */
namespace SelroLia.DOCs.DatabaseObjects.Import.Objects
{
	using System;
	using System.Collections.Generic;

	using static SelroLia.DOCs.Common.Extensions.ArrayExtensions;
	using SelroLia.DOCs.Common.TextSerializers;
	using SelroLia.DOCs.Data;

	internal static class DataDeserializer
	{
		/// <summary>
		/// Maps the type name found in the stream to a factory for an empty parameter. "Ext" keys
		/// give ExtendedParameter variants, and "Blob" maps to byte arrays.
		/// </summary>
		private static readonly Dictionary<string, Func<Parameter>> _parametersMap = new Dictionary<string, Func<Parameter>>
		{
			{ "Int32", () => new Parameter<Int32>() },
			{ "String", () => new Parameter<String>() },
			{ "Guid", () => new Parameter<Guid>() },
			{ "DateTime", () => new Parameter<DateTime>() },
			{ "Byte", () => new Parameter<Byte>() },
			{ "Double", () => new Parameter<Double>() },
			{ "Boolean", () => new Parameter<Boolean>() },
			{ "Single", () => new Parameter<Single>() },
			{ "Decimal", () => new Parameter<Decimal>() },
			{ "Int16", () => new Parameter<Int16>() },
			{ "Int64", () => new Parameter<Int64>() },
			{ "Blob", () => new Parameter<Byte[]>() },
			{ "Null", () => new NullParameter() },

			{ "ExtInt32", () => new ExtendedParameter<Int32>() },
			{ "ExtString", () => new ExtendedParameter<String>() },
			{ "ExtGuid", () => new ExtendedParameter<Guid>() },
			{ "ExtDateTime", () => new ExtendedParameter<DateTime>() },
			{ "ExtByte", () => new ExtendedParameter<Byte>() },
			{ "ExtDouble", () => new ExtendedParameter<Double>() },
			{ "ExtBoolean", () => new ExtendedParameter<Boolean>() },
			{ "ExtSingle", () => new ExtendedParameter<Single>() },
			{ "ExtDecimal", () => new ExtendedParameter<Decimal>() },
			{ "ExtInt16", () => new ExtendedParameter<Int16>() },
			{ "ExtInt64", () => new ExtendedParameter<Int64>() },
			{ "ExtBlob", () => new ExtendedParameter<Byte[]>() },
		};

		public static List<Parameter> ReadParameters(TextDataReader reader)
		{
			var reading = new List<Parameter>();

			if (!reader.ReadStartArray("Parameters"))
			{
				return reading;
			}

			while (reader.IsElement)
			{
				// In JSON the type name comes from forcing open the element's object; otherwise it
				// is the next element name. It must match a map key exactly under the default
				// string comparer.
				var name = reader.IsJson
					? reader.ReadForcedStartObjectName()
					: reader.GetNextName();

				if (!_parametersMap.TryGetValue(name, out var creator))
				{
					// The message is only the unmatched name, for example "Int8".
					throw new InvalidOperationException(name);
				}

				var parameter = creator();

				// The parameter receives the name it was created under and reads its own value
				// from the reader.
				parameter.Deserialize(name, reader);

				reading.Add(parameter);
			}

			reader.ReadEndArray();

			return reading;
		}

		public static List<GroupObjects<Int32>> ReadLinks(TextDataReader reader)
		{
			var reading = new List<GroupObjects<Int32>>();

			if (!reader.ReadStartArray("Links"))
			{
				return reading;
			}

			while (reader.IsElement)
			{
				// Stays 0 if the attribute callback does not run.
				int groupId = 0;
				var isComplexObject = reader.ReadStartObject("GroupLinks", () =>
					   {
						   groupId = reader.ReadIntAttribute("GroupId");
					   }
					);

				var currentGroup = new GroupObjects<Int32>(groupId);

				reading.Add(currentGroup);

				// A group with no body is still added, with empty Objects, and no ReadEndObject is
				// issued for it.
				if (!isComplexObject)
				{
					continue;
				}

				if (reader.ReadStartArray("Objects"))
				{
					while (reader.IsElement)
					{
						// An ID may be wrapped in an "int" object; the wrapper is closed only when
						// it was opened here.
						var isForced = reader.ReadForcedStartObject("int");

						var link = reader.ReadIntOuterValue();

						if (isForced)
						{
							reader.ReadEndObject();
						}

						currentGroup.Objects.Add(link);
					}

					reader.ReadEndArray();
				}

				// Closes the GroupLinks object opened by ReadStartObject.
				reader.ReadEndObject();
			}

			reader.ReadEndArray();

			return reading;
		}

		public static List<GroupObjects<AnyReferenceLink>> ReadAnyReferenceLinks(TextDataReader reader)
		{
			var reading = new List<GroupObjects<AnyReferenceLink>>();

			if (!reader.ReadStartArray("AnyReferenceLinks"))
			{
				return reading;
			}

			while (reader.IsElement)
			{
				var groupId = 0;

				var isComplexObject = reader.ReadStartObject("GroupLinks", () =>
					{
						groupId = reader.ReadIntAttribute("GroupId");
					});

				var currentGroup = new GroupObjects<AnyReferenceLink>(groupId);

				reading.Add(currentGroup);

				if (!isComplexObject)
				{
					continue;
				}

				if (isComplexObject && reader.ReadStartArray("Objects"))
				{
					while (reader.IsElement)
					{
						var isForced = reader.ReadForcedStartObject("link",
							() =>
							{
								// When this runs it overwrites groupId, which is not reset per
								// link, so later links in the group keep this value unless they
								// set their own.
								groupId = reader.ReadIntAttribute("GroupId");
							}
							);

						var objectId = reader.ReadIntOuterValue();

						if (isForced)
						{
							reader.ReadEndObject();
						}

						var link = new AnyReferenceLink
						{
							GroupId = groupId,
							ObjectId = objectId
						};

						currentGroup.Objects.Add(link);
					}

					reader.ReadEndArray();
				}

				reader.ReadEndObject();
			}

			reader.ReadEndArray();

			return reading;
		}

	}
}
