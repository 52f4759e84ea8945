/*
 * Models a named link from a parameter to a reference-catalog group and, optionally, one class in
 * that group, identified by a GuidKey. Every instance comes from a static Create overload, and all
 * of them go through the private constructor. That constructor requires a connection and creates a
 * fresh key when it gets a null or empty one. The group, the class and the group name are looked
 * up lazily through the connection's reference catalog and cached in private fields, which CopyTo
 * carries over. ToServerValue turns the link back into the data-layer type.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

namespace SelroLia.DOCs.Model.Structure
{
	public class ExtendedParameterReferenceLink
	{
		private ParameterGroup _parameterGroup;
		private ClassObject _classObject;
		private string _parameterGroupName;

		public GuidKey Key { get; private set; }
		public Guid Guid => Key.Guid;
		public int Id => Key.Id;
		public int ParameterId { get; private set; }
		public int GroupId { get; private set; }
		public int ClassId { get; private set; }
		public string Alias { get; set; }
		public string Comment { get; set; }

		/// <summary>
		/// The group is found by GroupId on first access and then cached; a null result is not
		/// cached, so the lookup runs again on the next access.
		/// </summary>
		public ParameterGroup ParameterGroup => _parameterGroup ?? (_parameterGroup = Connection.ReferenceCatalog.Find(GroupId)?.Description);
		/// <summary>
		/// The class is searched only within the resolved group, so it stays null whenever the
		/// group cannot be found.
		/// </summary>
		public ClassObject ClassObject => _classObject ?? (_classObject = ParameterGroup?.Classes.Find(ClassId));
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// The copy gets a key built from the source's Key, but none of the cached lookups, unlike
		/// CopyTo.
		/// </summary>
		public static ExtendedParameterReferenceLink Create(ExtendedParameterReferenceLink aliasInfo)
		{
			return new ExtendedParameterReferenceLink(aliasInfo.Connection, 
				aliasInfo.Key, 
				aliasInfo.ParameterId, 
				aliasInfo.GroupId, 
				aliasInfo.ClassId, 
				aliasInfo.Alias, 
				aliasInfo.Comment);
		}

		public static ExtendedParameterReferenceLink Create(ServerConnection connection, Data.ExtendedParameterReferenceLink aliasInfo)
		{
			// A null connection is rejected here, before any field of the data object is read.
			return new ExtendedParameterReferenceLink(connection ?? throw new ArgumentNullException(nameof(connection)), 
				aliasInfo.Key, 
				aliasInfo.ParameterId, 
				aliasInfo.GroupId, 
				aliasInfo.ClassId, 
				aliasInfo.Alias, 
				aliasInfo.Comment);
		}

		/// <summary>
		/// A null class gives ClassId 0. The given group and class pre-fill the caches, so no
		/// catalog lookup is needed later.
		/// </summary>
		public static ExtendedParameterReferenceLink Create(ParameterGroup parameterGroup, ClassObject parameterClass, int parameterId, string alias, string comment = "")
		{
			if (parameterGroup == null)
				throw new ArgumentNullException(nameof(parameterGroup));

			return new ExtendedParameterReferenceLink(parameterGroup.Connection, 
				null, 
				parameterId, 
				parameterGroup.Id, 
				parameterClass?.Id ?? 0, 
				alias, 
				comment)
			{
				_parameterGroup = parameterGroup,
				_classObject = parameterClass,
			};
		}

		public static ExtendedParameterReferenceLink Create(ServerConnection connection, int parameterId, int groupId, int classId, string alias, string comment = "")
		{
			// Passing a null key makes the constructor create a new random Guid for this link.
			return new ExtendedParameterReferenceLink(connection, 
				null, 
				parameterId, 
				groupId, 
				classId, 
				alias, 
				comment);
		}

			private ExtendedParameterReferenceLink(ServerConnection сonnection,
			GuidKey key,
			int parameterId,
			int groupId,
			int classId,
			string alias,
			string comment = "")
		{
			// The connection is required because the lazy group and class lookups go through it.
			this.Connection = сonnection ?? throw new ArgumentNullException(nameof(сonnection)); 
			SetKey(key);

			ParameterId = parameterId;
			GroupId = groupId;
			ClassId = classId;
			
			Alias = alias;
			Comment = comment;
		}

		internal Data.ExtendedParameterReferenceLink Source { get; set; }

		public override int GetHashCode()
		{
			// The hash uses only GroupId and Alias, which are a subset of the fields Equals
			// compares, so equal links always hash alike; for example GroupId 3 becomes 196608
			// after the shift and is then XORed with the alias hash.
			return GroupId.GetHashCode() << 16 ^ Alias.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Here the operands are typed as object, so this is a reference-equality shortcut.
			if (this == obj)
				return true;

			if (!(obj is ExtendedParameterReferenceLink alias))
				return false;

			// Equality ignores Key, ParameterId and Comment, so two links with different keys but
			// the same group, alias and class compare equal.
			return GroupId == alias.GroupId &&
			       Alias == alias.Alias &&
			       ClassId == alias.ClassId;
		}

		internal Data.ExtendedParameterReferenceLink ToServerValue()
		{
			return Data.ExtendedParameterReferenceLink.Create(
				Key,
				ParameterId,
				GroupId,
				ClassId,
				default(Guid),
				Alias,
				Comment);
		}

		/// <summary>
		/// Copies everything except Key, including the cached group, class and group name.
		/// </summary>
		internal void CopyTo(ExtendedParameterReferenceLink alias)
		{
			alias.Alias = Alias;
			alias.Comment = Comment;
			alias._parameterGroup = _parameterGroup;
			alias._classObject = _classObject;
			alias._parameterGroupName = _parameterGroupName;

			// The identifiers and the connection are also overwritten, so the target ends up
			// pointing at the same group and class as this link.
			alias.ParameterId = ParameterId;
			alias.GroupId = GroupId;
			alias.ClassId = ClassId;
			alias.Connection = Connection;
		}

		private void SetKey(GuidKey key)
		{
			// A null or empty key is replaced by a new random Guid; any other key is wrapped in a
			// new GuidKey.
			Key = key != null && key.IsEmpty == false
				? new GuidKey(key)
				: new GuidKey(Guid.NewGuid());
		}

		public ClassObject GetLinkedClassObject(ClassObject classObject, int groupId)
		{
			// The given class is checked first, then each class up its Base chain. For example,
			// with ClassId 5 and a chain 9→5→1, the class with Id 5 is returned. If groupId
			// differs from GroupId, nothing matches and the result is null.
			if (ClassId == classObject.Id && GroupId == groupId)
				return classObject;

			for (var @base = classObject.Base; @base != null; @base = @base.Base)
				if (ClassId == @base.Id && GroupId == groupId)
					return @base;

			return null;
		}

		public bool IsLinkedClass(int groupId, int classId)
		{
			return GroupId == groupId && ClassId == classId;
		}

		public string GetParameterGroupName()
		{
			// The name is cached once it resolves; a null name is not cached.
			return _parameterGroupName ?? (_parameterGroupName = ParameterGroup?.Name);
		}

		public override string ToString()
		{
			return $"Name: {Alias}, Id: {Id}, GroupId: {GroupId}, ClassId: {ClassId}";
		}
	}
}
