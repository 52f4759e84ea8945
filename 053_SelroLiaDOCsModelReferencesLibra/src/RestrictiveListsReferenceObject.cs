/*
 * Wraps a restrictive-list record with a name and a description, and with two relations: one to
 * library elements from any reference and one to users. Elements and users are linked and unlinked
 * through the base linked-object calls. CheckUserReferenceObject decides whether a given user
 * falls under the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class RestrictiveListsReferenceObject : SpecialReferenceObject<RestrictiveListsReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("827f8e5d-ba67-47d9-88c5-ffbfdf0a7c43");
			public static readonly Guid Description = new Guid("3528952b-926b-4636-9baf-6a29d9f89df5");
		}

		public class RelationKeys
		{
			public static readonly Guid LibraryElements = new Guid("1fdf5400-3652-41b5-9f6d-1ac52e1cdb1a");
			public static readonly Guid Users = new Guid("d6af7f68-8f24-4296-8804-14afc47e5ac6");
		}

		internal RestrictiveListsReferenceObject(RestrictiveListsReference reference)
			: base(reference)
		{ }

		new public RestrictiveListsType Class
		{
			get { return (RestrictiveListsType)base.Class; }
		}

		new public StringParameter Name
		{
			get { return (StringParameter)base[RestrictiveListsReferenceObject.FieldKeys.Name]; }
		}

		new public StringParameter Description
		{
			get { return (StringParameter)base[RestrictiveListsReferenceObject.FieldKeys.Description]; }
		}

		public AnyReferenceLink LibraryElementsLink
		{
			get { return Links.AnyReference[RelationKeys.LibraryElements]; }
		}

		public IReadOnlyList<UserReferenceObject> Users
		{
			// Each read calls GetObjects again, and CheckUserReferenceObject reads this property
			// twice.
			get { return GetObjects<UserReferenceObject>(RelationKeys.Users); }
		}

		public ReferenceObject AddLibraryElements(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.LibraryElements, newLinkedObject);
		}

		public bool RemoveLibraryElements(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.LibraryElements, linkedObject);
		}

		public UserReferenceObject AddUser(UserReferenceObject userReferenceObject)
		{
			// Because of the as cast, a linked object that is not a UserReferenceObject comes back
			// as null.
			return AddLinkedObject(RelationKeys.Users, userReferenceObject) as UserReferenceObject;
		}

		public bool RemoveUser(UserReferenceObject userReferenceObject)
		{
			return RemoveLinkedObject(RelationKeys.Users, userReferenceObject);
		}

		/// <summary>
		/// An empty Users list admits every user. Otherwise the user matches if it is listed
		/// directly or if any parent object, loaded recursively upward from the user, is listed.
		/// For example, a user whose parent is in Users passes even though the user is not listed.
		/// </summary>
		public bool CheckUserReferenceObject(UserReferenceObject userRO)
		{
			if (Users.Count == 0)
				return true;

			var userParentGroups = userRO.Reference.RecursiveLoad(new[] { (ReferenceObject)userRO }, RelationLoadSettings.RecursiveLoadDirection.Parent);

			return Users.Any(u => u == userRO || userParentGroups.Contains(u));
		}
    }
}
