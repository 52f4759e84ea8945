/*
 * Snapshots a ParameterInfo as XML text in its PreviousState and compares that snapshot with the
 * live object. FixParameterState stores the serialized form only while PreviousState is empty.
 * GetPreviousPropertiesState and GetDeltaFromStates turn that text back into an object and pass
 * it, with a list of eight property names, to ObjectPropertiesState or ObjectStatesDelta. All XML
 * goes through one XmlSerializer per generic type, built on first use under a lock and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	using Common;
	using Common.Collections;
	using Common.DataSerializers;

	internal static class ParameterInfoOptionsExtension
	{
		/// <summary>
		/// The options value is passed by reference, so the changed flags reach the caller.
		/// </summary>
		internal static void SetFlag(ref this ParameterInfo.ParameterInfoOptions optionsProperty, ParameterInfo.ParameterInfoOptions option, bool setFlag)
		{
			// Setting ORs the option bits in; clearing ANDs with their complement, so other flags
			// are untouched. For example, options 0b011 cleared of 0b001 become 0b010.
			if (setFlag)
			{
				optionsProperty = optionsProperty | option;
			}
			else
			{
				optionsProperty &= ~option;
			}
		}
	}

	public static class ParameterInfoPropertiesStateExtension
	{
		/// <summary>
		/// Only typeof(ParameterInfo) is registered, and its eight names are the properties placed
		/// in snapshots and deltas.
		/// </summary>
		private static readonly TypeDictionary<List<string>> _deltaFields;

		static ParameterInfoPropertiesStateExtension()
		{
			_deltaFields = new TypeDictionary<List<string>> { { typeof(ParameterInfo), new List<string>(8) { nameof(ParameterInfo.CertificateGuid), nameof(ParameterInfo.ParameterType), nameof(ParameterInfo.FieldName), nameof(ParameterInfo.Length), nameof(ParameterInfo.Nullable), nameof(ParameterInfo.DefaultValue), nameof(ParameterInfo.NormalizedFieldName), nameof(ParameterInfo.IsIndexed) } } };
		}

		/// <summary>
		/// Фиксация предыдущего состояния параметра.
		/// <para>Производится сериализация пустого параметра. Пустой параметр сериализуется только в случае, если его сохранённое предыдущее состояние пустое.</para>
		/// </summary>
		public static void FixParameterState<T>(this T parameterInfo) where T : ParameterInfo
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			// An existing snapshot is kept, so repeated calls keep the earliest state until
			// PreviousState is emptied.
			if (!string.IsNullOrEmpty(parameterInfo.PreviousState))
			{
				return;
			}

			// Serialize returns an empty string for a negative Key.Id, which leaves PreviousState
			// empty so a later call tries again.
			parameterInfo.PreviousState = parameterInfo.Serialize();
		}

		/// <summary>
		/// Получить строковое состояния параметра
		/// </summary>
		public static string GetCurrentState<T>(this T parameterInfo) where T : ParameterInfo
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			return parameterInfo.Serialize();
		}

		public static ObjectPropertiesState GetPreviousPropertiesState<T>(this T parameterInfo) where T : ParameterInfo
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			T previousStateObject;

			try
			{
				previousStateObject = string.IsNullOrEmpty(parameterInfo.PreviousState) ? null : ParameterInfoSerializationExtension.Deserialize<T>(parameterInfo.PreviousState);
			}
			catch
			{
				// A snapshot that fails to deserialize is treated like a missing one.
				previousStateObject = null;
			}

			ObjectPropertiesState propertiesState = new ObjectPropertiesState();

			// With no usable snapshot the live object is recorded, so the result then holds the
			// current values.
			propertiesState.PutObject(_deltaFields.Get<T>(), previousStateObject ?? parameterInfo);

			return propertiesState;
		}

		/// <summary>
		/// Получить дельту состояний поля
		/// </summary>
		public static ObjectStatesDelta GetDeltaFromStates<T>(this T parameterInfo) where T : ParameterInfo
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			ObjectStatesDelta propertiesState = new ObjectStatesDelta();

			T previousStateObject;

			try
			{
				previousStateObject = string.IsNullOrEmpty(parameterInfo.PreviousState) ? null : ParameterInfoSerializationExtension.Deserialize<T>(parameterInfo.PreviousState);
			}
			catch
			{
				// Unlike GetPreviousPropertiesState, a failed parse yields an empty delta instead
				// of falling back to the live object.
				return propertiesState;
			}

			// When PreviousState is empty, null is passed as the previous object.
			propertiesState.PutDelta(_deltaFields.Get<T>(), previousStateObject, parameterInfo, true);

			return propertiesState;
		}
	}

	public static class ParameterInfoSerializationExtension
	{
		private static readonly TypeDictionary<XmlSerializer> _serializers;
		private static readonly object _syncRoot;
		private static readonly XmlSerializerNamespaces _emptyNameSpace;

		static ParameterInfoSerializationExtension()
		{
			_serializers = new TypeDictionary<XmlSerializer>();
			_syncRoot = new object();
			_emptyNameSpace = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace keeps the xsi and xsd namespace
			// declarations off the root element.
			_emptyNameSpace.Add(string.Empty, string.Empty);
		}

		private static XmlSerializer GetSerializer<T>() where T : ParameterInfo
		{
			// The lock covers both lookup and insertion, so concurrent first calls for one type
			// store a single serializer.
			lock (_syncRoot)
			{
				Type type = typeof(T);

				if (!_serializers.TryGetValue(type, out XmlSerializer serializer))
				{
					// ParameterListValue and UpdatedParameterListValue are passed as extra types
					// so list values of either class can be written and read.
					serializer = new XmlSerializer(type, new[] { typeof(ParameterListValue), typeof(UpdatedParameterListValue) });
					_serializers[type] = serializer;
				}

				return serializer;
			}
		}

		/// <summary>
		/// Сериализация параметра
		/// </summary>
		public static string Serialize<T>(this T parameterInfo) where T : ParameterInfo
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			// A negative Id produces no XML at all, and the object is left unchanged.
			if (parameterInfo.Key.Id < 0)
			{
				return string.Empty;
			}

			// The key is rebuilt as a new GuidKey from its Id and Guid, and so is the aliased
			// master key below; this changes the parameter object itself.
			parameterInfo.Key = new GuidKey(parameterInfo.Key.Id, parameterInfo.Key.Guid);

			if (parameterInfo is AliasedParameterInfo aliasedParameter && (aliasedParameter.MasterAttributeKey != null))
			{
				aliasedParameter.MasterAttributeKey = new GuidKey(aliasedParameter.MasterAttributeKey.Id, aliasedParameter.MasterAttributeKey.Guid);
			}

			XmlWriterSettings writerSettings = new XmlWriterSettings
			{
				Encoding = Encoding.UTF8,
				Indent = true,
				OmitXmlDeclaration = true,
			};

			if (parameterInfo.ListValues != null)
			{
				foreach (ParameterListValue value in parameterInfo.ListValues)
				{
					// One leading U+0001 character is removed from each list value name in place;
					// for example, U+0001 followed by "Red" becomes "Red".
					if (!string.IsNullOrEmpty(value.Name) && value.Name.StartsWith('\u0001'))
					{
						value.Name = value.Name.Substring(1);
					}
				}
			}

			StringBuilder stringBuilder = new StringBuilder();

			// Types with the internal data contract attribute are written from a Clone(), others
			// directly.
			object valueToSerialize = parameterInfo.GetType().HasInternalDataContractAttribute() ? parameterInfo.Clone() : parameterInfo;

			// Any exception is caught here, and the method still returns the builder's contents.
			try
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, writerSettings))
				{
					// The serializer is picked by the generic type T, not by
					// parameterInfo.GetType().
					GetSerializer<T>().Serialize(xmlWriter, valueToSerialize, _emptyNameSpace);

					xmlWriter.Flush();
				}
			}
			catch (Exception ex)
			{
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Десериализация параметра
		/// </summary>
		public static T Deserialize<T>(string xml) where T : ParameterInfo
		{
			// Empty input, a root object not of type T, and any exception below all give null.
			if (string.IsNullOrEmpty(xml))
			{
				return null;
			}

			try
			{
				XmlSerializer serializer = GetSerializer<T>();

				using (StringReader stringReader = new StringReader(xml))
				using (XmlReader xmlReader = XmlReader.Create(stringReader))
				{
					return serializer.Deserialize(xmlReader) as T;
				}
			}
			catch (Exception ex)
			{
			}

			return null;
		}
	}
}
