/*
 * Holds the links of one extended parameter and controls how the list may change. Each constructor
 * builds its own link instances, either by wrapping server records or by copying the given links,
 * so the list never shares entries with its source. Two flags gate changes: IsEditable allows
 * editing entries, and IsEditableList allows adding, deleting and editing. The internal Add,
 * Update, Delete and SetAliases methods check these flags, while the public list-style members act
 * on the list directly. Entries whose Alias is null or empty mark a link to a group or class
 * rather than a named alias, and the IsLinked queries look only at those.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public class ExtendedParameterReferenceLinksList : IEnumerable<ExtendedParameterReferenceLink>, ICloneable
	{
		public bool IsEditable { get; set; } = true;

		/// <summary>
		/// Можно ли изменять список
		/// </summary>
		public bool IsEditableList { get; set; } = true;
		
		internal ExtendedParameterReferenceLinksList(ServerConnection connection, ExtendedParameterInfo dataParameterInfo)
		{
			if (dataParameterInfo == null)
				throw new ArgumentNullException(nameof(dataParameterInfo));

			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			InitializeAliases(dataParameterInfo.Aliases);
		}

		/// <summary>
		/// The editability flags are not copied; the new list starts with both set to true.
		/// </summary>
		public ExtendedParameterReferenceLinksList(ExtendedParameterReferenceLinksList source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			Connection = source.Connection;
			InitializeAliases(source.Aliases);
		}

		public ExtendedParameterReferenceLinksList(ServerConnection connection, IEnumerable<ExtendedParameterReferenceLink> aliases)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			InitializeAliases(aliases);
		}

		private void InitializeAliases(IEnumerable<Data.ExtendedParameterReferenceLink> aliases)
		{
			// A null source gives an empty list with room for four entries.
			Aliases = aliases == null ? new List<ExtendedParameterReferenceLink>(4) : aliases.Select(alias => ExtendedParameterReferenceLink.Create(Connection, alias)).ToList();
		}

		private void InitializeAliases(IEnumerable<ExtendedParameterReferenceLink> aliases)
		{
			Aliases = aliases == null ? new List<ExtendedParameterReferenceLink>(4) : aliases.Select(alias => ExtendedParameterReferenceLink.Create(alias)).ToList();
		}

		internal ServerConnection Connection { get; }
		internal List<ExtendedParameterReferenceLink> Aliases { get; set; }

		public bool CanAdd => IsEditableList;
		public bool CanEdit => IsEditable;
		public bool CanDelete => IsEditableList;
		public bool CanEditList => IsEditableList;

		/// <summary>
		/// Checks run in this order: permission, extended parameter, non-zero parameter and group
		/// ids, non-blank alias, then uniqueness of alias, group and class in the parameter's own
		/// alias list. classId 0 is accepted and links the whole group. Because a blank alias is
		/// rejected, this method cannot create the group or class link entries that the IsLinked
		/// checks look for.
		/// </summary>
		internal ExtendedParameterReferenceLink AddAlias(ParameterInfo parameter, int groupId, int classId, string alias, string comment = "")
		{
			if (!CanAdd)
				throw new NotSupportedException(Strings.Messages.ValueListAddingValuesForbidden);
			
			ParameterInfoValidator.ThrowIfNotExtendedParameter(parameter);

			if (parameter.Id == 0)
				throw new InvalidOperationException("Id = 0");
			if (groupId == 0)
				throw new InvalidOperationException("groupId = 0");
			if (String.IsNullOrWhiteSpace(alias))
				throw new ArgumentNullException(nameof(alias));
			if (parameter.Aliases.ContainsAlias(alias, groupId, classId))
				throw new InvalidOperationException(String.Format(Strings.Messages.AliasAlreadyContainsError, alias));

			var newAlias = ExtendedParameterReferenceLink.Create(Connection, parameter.Id, groupId, classId, alias, comment);
			Aliases.Add(newAlias);

			return newAlias;
		}

		internal void UpdateAlias(int index, string alias)
		{
			// Passes when either IsEditable or IsEditableList is true.
			if (!CanEdit && !CanEditList)
				throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

			if (String.IsNullOrWhiteSpace(alias))
				throw new ArgumentNullException(nameof(alias));

			// The entry is replaced with a modified copy rather than changed in place, so anyone
			// holding the old instance keeps the old text; an index out of range throws from the
			// list.
			var newAlias = ExtendedParameterReferenceLink.Create(Aliases[index]);
			newAlias.Alias = alias;
			Aliases[index] = newAlias;
		}

		internal void UpdateComment(int index, string comment)
		{
			if (!CanEdit && !CanEditList)
				throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

			var newAlias = ExtendedParameterReferenceLink.Create(Aliases[index]);
			newAlias.Comment = comment;
			Aliases[index] = newAlias;
		}
		
		internal void UpdateAlias(int index, ExtendedParameterReferenceLink alias)
		{
			if (!CanEdit && !CanEditList)
				throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

			if (alias == null)
				throw new ArgumentNullException(nameof(alias));

			var newAlias = ExtendedParameterReferenceLink.Create(alias);
			Aliases[index] = newAlias;
		}
		
		internal void DeleteAlias(int index)
		{
			if (!CanDelete)
				throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

			Aliases.RemoveAt(index);
		}
		
		/// <summary>
		/// Merges the given links into the list by Key.Guid. For example, with existing A and B and
		/// incoming A2 and C: A takes the values of A2 in place, C is added as a copy, and the
		/// leftover B counts as a deletion that needs CanDelete; the result is A then C, in
		/// incoming order.
		/// </summary>
		internal virtual void SetAliases(IEnumerable<ExtendedParameterReferenceLink> aliases)
		{
			// ToDictionary throws if two existing entries share a Guid.
			var existingAliases = Aliases.ToDictionary(alias => alias.Key.Guid);
			var newAliases = new List<ExtendedParameterReferenceLink>();
			
			foreach (var alias in aliases)
			{
				ExtendedParameterReferenceLink existAliasInfo;

				if (existingAliases.TryGetValue(alias.Key.Guid, out existAliasInfo))
				{
					if (!CanEdit && !CanEditList)
						throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

					alias.CopyTo(existAliasInfo);
					// Removing the matched key means a second incoming link with the same Guid is
					// treated as new and copied.
					existingAliases.Remove(alias.Key.Guid);
				}
				else
				{
					if (!CanAdd)
						throw new NotSupportedException(Strings.Messages.ValueListAddingValuesForbidden);

					existAliasInfo = ExtendedParameterReferenceLink.Create(alias);
				}

				newAliases.Add(existAliasInfo);
			}

			// Aliases is replaced only after all checks pass, but matched entries have already
			// received their new values by this point.
			if (existingAliases.Count > 0 && !CanDelete)
				throw new NotSupportedException(Strings.Messages.ValueListEditingForbidden);

			Aliases = newAliases;
		}

		internal ExtendedParameterReferenceLink FindAlias(string aliasToFind, int groupId)
		{
			return Aliases.FirstOrDefault(alias => alias.Alias == aliasToFind && alias.GroupId == groupId);
		}

		internal ExtendedParameterReferenceLink FindAlias(string aliasToFind, int groupId, int classId)
		{
			return Aliases.FirstOrDefault(alias => alias.Alias == aliasToFind && 
			                       alias.GroupId == groupId && 
			                       alias.ClassId == classId);
		}

		internal List<ExtendedParameterReferenceLink> FindAliases(int groupId)
		{
			return Aliases.FindAll(alias => alias.GroupId == groupId);
		}

		internal List<ExtendedParameterReferenceLink> FindAliases(int groupId, int classId)
		{
			return Aliases.FindAll(alias => alias.GroupId == groupId && alias.ClassId == classId);
		}
		
		internal List<ExtendedParameterReferenceLink> FindAliases(string aliasToFind, int groupId)
		{
			return Aliases.FindAll(alias => alias.Alias == aliasToFind && alias.GroupId == groupId);
		}

		internal List<ExtendedParameterReferenceLink> FindAliases(string aliasToFind, int groupId, int classId)
		{
			return Aliases.FindAll(alias => alias.Alias == aliasToFind &&
			                                alias.GroupId == groupId &&
			                                alias.ClassId == classId);
		}

		public bool ContainsAlias(string aliasToFind, int groupId, int classId)
		{
			return Aliases.Any(alias => alias.Alias == aliasToFind && alias.GroupId == groupId && alias.ClassId == classId);
		}
		
		public bool IsLinkedGroup(int groupId)
		{
			return Aliases.Any(alias => String.IsNullOrEmpty(alias.Alias) && alias.GroupId == groupId);
		}

		public bool IsLinkedGroupOnly(int groupId)
        {
			return Aliases.Any(alias => String.IsNullOrEmpty(alias.Alias) && alias.GroupId == groupId && alias.ClassId == 0);
		}

		public bool IsLinkedClassAndGroup(int groupId, int classId)
		{
			return Aliases.Any(alias => String.IsNullOrEmpty(alias.Alias) && alias.GroupId == groupId && alias.ClassId == classId);
		}

		public bool IsLinkedClassOrGroup(int groupId, int classId)
		{
			// A ClassId of 0 marks a link to the whole group, so it matches any classId.
			return Aliases.Any(alias => String.IsNullOrEmpty(alias.Alias) && alias.GroupId == groupId && (alias.ClassId == classId || alias.ClassId == 0));
		}

		/// <summary>
		/// Same merge by Key.Guid as SetAliases, but without any permission checks; entries missing
		/// from the source are dropped.
		/// </summary>
		internal void UpdateFrom(ICollection<ExtendedParameterReferenceLink> sourceAliasesList)
		{
			var existingAliases = Aliases.ToDictionary(alias => alias.Key.Guid);
			var newAliases = new List<ExtendedParameterReferenceLink>(sourceAliasesList.Count);

			foreach (var alias in sourceAliasesList)
			{
				ExtendedParameterReferenceLink existAliasInfo;

				if (existingAliases.TryGetValue(alias.Key.Guid, out existAliasInfo))
					alias.CopyTo(existAliasInfo);
				else
					existAliasInfo = ExtendedParameterReferenceLink.Create(alias);

				newAliases.Add(existAliasInfo);
			}
			Aliases = newAliases;
		}

		internal List<ExtendedParameterReferenceLink> CreateNewAliases()
		{
			// Returns copies, so changes to them do not reach this list until they are passed
			// back, for example through SetAliases.
			return Aliases.ConvertAll(alias => ExtendedParameterReferenceLink.Create(alias));
		}

		internal List<Data.ExtendedParameterReferenceLink> ToServerList()
		{
			return Aliases.Select(alias => alias.ToServerValue()).ToList();
		}

		public ClassObject GetLinkedClassObject(ClassObject classObject, int groupId)
		{
			// ContainsAlias compares with ==, so only an Alias equal to the empty string matches
			// here, not a null one; the class is tried first, then each base up the chain.
			if (ContainsAlias(String.Empty, groupId, classObject.Id))
				return classObject;

			for (var @base = classObject.Base; @base != null; @base = @base.Base)
				if (ContainsAlias(String.Empty, groupId, @base.Id))
					return @base;

			return null;
		}

		public int IndexOf(ExtendedParameterReferenceLink item)
		{
			return Aliases.IndexOf(item);
		}

		/// <summary>
		/// These list-style members do not consult the Can flags.
		/// </summary>
		public virtual void Insert(int index, ExtendedParameterReferenceLink item)
		{
			Aliases.Insert(index, item);
		}

		public virtual void RemoveAt(int index)
		{
			Aliases.RemoveAt(index);
		}

		public virtual ExtendedParameterReferenceLink this[int index]
		{
			get => Aliases[index];
            // A null value throws InvalidOperationException instead of being stored.
            set => Aliases[index] = value ?? throw new InvalidOperationException();
		}

		public virtual void Add(ExtendedParameterReferenceLink item)
		{
			Aliases.Add(item);
		}

		public virtual void Clear()
		{
			Aliases.Clear();
		}

		public bool Contains(ExtendedParameterReferenceLink item)
		{
			return Aliases.Contains(item);
		}

		public void CopyTo(ExtendedParameterReferenceLink[] array, int arrayIndex)
		{
			Aliases.CopyTo(array, arrayIndex);
		}

		public int Count => Aliases.Count;

		public virtual bool IsReadOnly => true;

		public virtual bool Remove(ExtendedParameterReferenceLink item)
		{
			return Aliases.Remove(item);
		}

		public IEnumerator<ExtendedParameterReferenceLink> GetEnumerator()
		{
			return Aliases.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		/// <summary>
		/// Goes through the copy constructor, so the entries are new instances built from the same
		/// keys.
		/// </summary>
		public virtual ExtendedParameterReferenceLinksList Clone()
		{
			return new ExtendedParameterReferenceLinksList(this);
		}

		object ICloneable.Clone() => Clone();
	}
}
