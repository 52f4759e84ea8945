/*
 * Describes a named storage of extended parameters identified by a GuidKey, with equality and
 * hashing based only on that key. Its constructors either build the key from an id and a Guid or
 * copy a given key into a new GuidKey.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	[DataContract]
	public class ExtendedParametersStorage : ICloneable
	{
		/// <summary>
		/// A new instance is built on every read, with id 0, a fixed Guid and a localized name and
		/// comment, so a caller can change it without affecting later reads.
		/// </summary>
		public static ExtendedParametersStorage DefaultValuesStorage => new ExtendedParametersStorage(0, ExtendedParameters.Consts.DefaultValuesStorageGuid, Strings.Texts.ExtendedParameterDefaultStorageName, Strings.Texts.ExtendedParameterDefaultStorageComment);

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Comment { get; set; }

		/// <summary>
		/// Leaves Key null; the other constructors chain here and then set it.
		/// </summary>
		public ExtendedParametersStorage(string name, string comment)
		{
			Name = name;
			Comment = comment;
		}

		public ExtendedParametersStorage(int id, Guid guid, string name, string comment) : this(name, comment)
		{
			Key = new GuidKey(id, guid);
		}

		public ExtendedParametersStorage(GuidKey key, string name, string comment) : this(name, comment)
		{
			Key = new GuidKey(key);
		}

		public override string ToString()
		{
			return "[" + Key.ToString() + "] '" + Name + "' " + Comment;
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			ExtendedParametersStorage storage = obj as ExtendedParametersStorage;

			return storage != null && Key.Equals(storage.Key);
		}

		public string GetSetNumberString()
		{
			// For example, Id 12 yields "12", while an empty key or Id 0 yields an empty string.
			if (!Key.IsEmpty && Key.Id != 0)
			{
				return Key.Id.ToString();
			}

			return string.Empty;
		}

		public object Clone()
		{
			return new ExtendedParametersStorage(Key, Name, Comment);
		}
	}
}
