/*
 * Converts a reference object to a string and back through TypeConverter, so that it can be stored
 * as serialized XML. ConvertTo climbs from a nested object to its top-level master object and
 * records the link groups passed on the way as a path. It stores the root's reference and object
 * GUIDs with that path in ReferenceObjectData, then wraps that in ExtendedData. ConvertFrom takes
 * a ServerConnection from the context, unwraps both layers, finds the root object again and
 * follows the path back down.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class ReferenceObjectTypeConverter : TypeConverter
	{
		private static readonly Type _stringType = typeof( string );

		private ReferenceObjectTypeConverter()
		{
		}

		/// <summary>
		/// The constructor is private, so this shared instance is the only one.
		/// </summary>
		internal static ReferenceObjectTypeConverter Instance { get; } = new ReferenceObjectTypeConverter();

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (!(value is ReferenceObject referenceObject))
				throw new ArgumentException(nameof(value));

			// The connection is read before referenceObject is replaced by its root, and both
			// serializations below use it.
			ServerConnection connection = referenceObject.Reference.Connection;
			ReferencePath path = null;
			// A master object is stored with no path, so ConvertFrom returns it directly. A nested
			// object is replaced by its root, and path leads back down to it.
			if (!referenceObject.IsMaster)
				referenceObject = WritePath(referenceObject, out path);

			var referenceObjectData = new ReferenceObjectData()
			{
				ReferenceGuid = referenceObject.Reference.ParameterGroup.Guid,
				ObjectGuid = referenceObject.Guid,
				Path = path?.Serialize(ObjectSerializationMode.Guid, false)
			};

			var extendedData = new ExtendedData()
			{
				DataType = StringsHelper.GetTypeName(referenceObjectData.GetType()),
				Data = XmlSerializerManager.Serialize(referenceObjectData, connection, true, true)
			};

			// This yields two layers of XML: the outer ExtendedData, whose Data field is itself
			// the XML text of referenceObjectData.
			return XmlSerializerManager.Serialize(extendedData, connection, true, true);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// A context whose Instance is not a ServerConnection also raises
			// ArgumentNullException.
			if (!(context.Instance is ServerConnection connection))
				throw new ArgumentNullException(nameof(connection));

			if (!(value is string str) || string.IsNullOrEmpty(str))
				return null;

			var extendedData = XmlSerializerManager.Deserialize<ExtendedData>(str, connection, true);

			// A type name other than ReferenceObjectData, or an unresolvable one, yields null rather
			// than an exception.
			if (Type.GetType(extendedData.DataType, false) is var dataType && dataType != typeof(ReferenceObjectData))
				return null;

			if (!(XmlSerializerManager.Deserialize(extendedData.Data, dataType, connection, true) is ReferenceObjectData data))
				return null;

			if (data.ReferenceGuid == Guid.Empty || data.ObjectGuid == Guid.Empty)
				return null;

			// A null reference and an object that cannot be found both give null.
			if (ProcessesReferencesStorage.GetReferenceIfSystem(connection, data.ReferenceGuid)?.Find(data.ObjectGuid) is var referenceObject && referenceObject == null)
				return null;

			if (data.Path == null)
				return referenceObject;

			ObjectValue objectValue = referenceObject.GetObjectValue(data.Path, false);

			if (objectValue.IsObject)
				return ((ReferenceObjectValue)objectValue).Object;

			// For a collection, the first ReferenceObjectValue in it is returned, or null if it
			// has none.
			if (objectValue.IsCollection)
			{
				objectValue = ((ListObjectValueCollection)objectValue).OfType<ReferenceObjectValue>().FirstOrDefault();
				return ((ReferenceObjectValue)objectValue)?.Object;
			}

			return null;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == _stringType;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _stringType;
		}

		/// <summary>
		/// Recursion builds the path from the root down. Take a child under a parent under a
		/// master: the innermost call creates the path from the master's parameter group, then the
		/// parent's link group is added, then the child's, and the master is returned.
		/// </summary>
		private static ReferenceObject WritePath(ReferenceObject ro, out ReferencePath path)
		{
			if (ro.IsMaster)
			{
				path = new ReferencePath(ro.Reference.ParameterGroup);
				return ro;
			}

			ReferenceObject rootObject = WritePath(ro.MasterObject, out path);
			path.AddGroup(ro.Reference.LinkInfo.LinkGroup);
			return rootObject;
		}
	}
}
