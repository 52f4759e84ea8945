/*
 * Builds or edits an extended parameter of a parameter group and manages its aliases, which are
 * links that show the same parameter under another name in a group and, optionally, a class. One
 * set of constructors wraps an existing parameter and copies its storage id and alias list into
 * the editable data. The others start a new parameter in a group and can attach it to a class
 * right away. For a new parameter the alias list lives in a field until FixParameterState writes
 * it into the data; for an existing one it is read from that parameter and written back to it.
 * Save and SaveAsync re-copy from the existing parameter when it is modified or added. AfterSave
 * then replaces the group's aliased parameters and refreshes one-to-one parameter lists.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Structure;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using AliasedParameterInfo = SelroLia.DOCs.Model.Internal.Structure.AliasedParameterInfo;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ExtendedParameterInfoBuilder : ParameterInfoBuilder
	{

		/// <summary>
		/// For a new parameter this is the only copy of the alias list until FixParameterState
		/// converts it into the data. For an existing parameter the getter keeps overwriting it
		/// with that parameter's list.
		/// </summary>
		private ExtendedParameterReferenceLinksList _extendedParameterInfoAliases;
		/// <summary>
		/// Set only by the constructor that takes a class; otherwise it is null, ParameterClass
		/// returns null and default attachment uses class id 0.
		/// </summary>
		private readonly SelroLia.DOCs.Model.Classes.ClassObject _classOfGroup;

        public ExtendedParameterInfoBuilder(ServerConnection connection, ParameterInfo sourceParameter)
			: base(sourceParameter)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			// The source is checked before ParameterInfo is assigned or anything is copied into
			// the data.
			ParameterInfoValidator.ThrowIfNotExtendedParameter(sourceParameter);

			ParameterInfo = sourceParameter;
			// CopyFrom runs the base copy and then InternalCopyFrom, which brings over the storage
			// id and the aliases.
			CopyFrom(sourceParameter);
		}

		/// <summary>
		/// Starts a new parameter in the group without a class, and no default group attachment is
		/// made.
		/// </summary>
		public ExtendedParameterInfoBuilder(ServerConnection connection, ParameterGroup group)
			: base(group)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ExtendedParameterInfoBuilder(ServerConnection connection, ParameterGroup group, ClassObject classOfGroup, bool attachToClass = true)
			: base(group)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			_classOfGroup = classOfGroup ?? throw new ArgumentNullException(nameof(classOfGroup));

			// This runs after _classOfGroup is assigned because the attachment reads
			// ParameterClass for the class id. Run earlier, it would pass 0.
			if (attachToClass)
			{
				CreateDefaultAttachToClass();
			}
		}

        /// <summary>
        /// Клонирование параметра в группу.
        /// </summary>
		public ExtendedParameterInfoBuilder(ServerConnection connection, ParameterGroup group, ParameterInfo sourceParameter)
			: base(group, sourceParameter)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			ParameterInfoValidator.ThrowIfNotExtendedParameter(sourceParameter);

			ParameterInfo = sourceParameter;
			CopyFrom(sourceParameter);
		}

        public override bool IsExtendedParameterBuilder => true;

		public ExtendedParameterReferenceLinksList Aliases
		{
			get
			{
				// With no existing extended parameter, the locally held list is returned, and it
				// is created on first use.
				if (!(ParameterInfo is SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo parameterInfo))
				{
					return _extendedParameterInfoAliases ?? (_extendedParameterInfoAliases = new ExtendedParameterReferenceLinksList(Connection, Data as SelroLia.DOCs.Data.ExtendedParameterInfo));
				}

				// For an existing parameter its own list wins on every read and replaces the
				// field. When it has none, a new list over its source is returned and kept in the
				// field but is not set on the parameter.
				return _extendedParameterInfoAliases = parameterInfo.Aliases ?? new ExtendedParameterReferenceLinksList(Connection, parameterInfo.Source as SelroLia.DOCs.Data.ExtendedParameterInfo);
			}
			set
			{
				_extendedParameterInfoAliases = value;

				// The parameter also receives the list, since the getter prefers the parameter's
				// list over the field and would otherwise hide the new value.
				if (ParameterInfo is SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo parameterInfo)
				{
					parameterInfo.SetAliases(_extendedParameterInfoAliases);
				}

				SetModified();
			}
		}

		public override ServerConnection Connection { get; }

		public ClassObject ParameterClass => _classOfGroup;

		public override void FixParameterState()
		{
			if (Data is SelroLia.DOCs.Data.ExtendedParameterInfo dataParameter)
			{
				// The previous state is cleared before the current one is fixed.
				dataParameter.PreviousState = null;

				dataParameter.FixParameterState();

				// Only a new parameter needs this step: its aliases exist only in the field, while
				// an existing parameter's aliases reach the data through InternalCopyFrom.
				if (ParameterInfo == null && _extendedParameterInfoAliases != null)
				{
					dataParameter.Aliases = _extendedParameterInfoAliases.ToServerList();
				}
			}
		}

		protected override SelroLia.DOCs.Data.ParameterInfo CreateParameterInfoTemplate(int groupId)
		{
			// Each template gets a fresh GuidKey, the extended type id and the given group id.
			return new SelroLia.DOCs.Data.ExtendedParameterInfo(ParameterTypeId.Extended)
			{
				Key = new GuidKey(),
				GroupId = groupId
			};
		}

		public override void CopyFrom(ParameterInfo sourceParameter)
		{
			base.CopyFrom(sourceParameter);

			InternalCopyFrom(sourceParameter);
		}

		internal void InternalCopyFrom(ParameterInfo sourceParameter)
		{
			ParameterInfoValidator.ThrowIfNotExtendedParameter(sourceParameter);

			// When either side is not the extended type, the data is left unchanged without an
			// error.
			if (!(Data is SelroLia.DOCs.Data.ExtendedParameterInfo parameterData) || !(sourceParameter is SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo sourceInfo))
			{
				return;
			}

			parameterData.ValuesStorageId = sourceInfo.ValuesStorageId;
			parameterData.Aliases = sourceInfo.AliasesToServerList();
			// The field holds the source's own list object, so later alias edits through this
			// builder change that list.
			_extendedParameterInfoAliases = sourceInfo.Aliases;
		}

		internal void CreateDefaultAttachToClass()
		{
			// Attaches at most once: nothing happens without a group, for non-extended data, when
			// the data is already linked to any group, or when the group id is 0.
			if (ParameterGroup == null)
			{
				return;
			}

			if (!(Data is SelroLia.DOCs.Data.ExtendedParameterInfo parameterData))
			{
				return;
			}

			if (!parameterData.IsLinkedToAnyGroup && ParameterGroup.Id != 0)
			{
				// Without a class the class id passed is 0, and the third argument is an empty
				// string.
				parameterData.AttachToGroup(ParameterGroup.Id, (ParameterClass?.Id).GetValueOrDefault(), "");
			}
		}

		public override void Save()
		{
			if (ParameterInfo != null)
			{
				// Re-reading the storage id and aliases right before the base save lets edits made
				// on the parameter's alias list reach the saved data.
				if (IsModified || IsAdded)
				{
					InternalCopyFrom(ParameterInfo);
				}
			}

			base.Save();
		}

		public override System.Threading.Tasks.Task SaveAsync(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
		{
            if (ParameterInfo != null)
			{
				// Same pre-save step as Save. It runs synchronously before the base save task is
				// returned.
				if (IsModified || IsAdded)
				{
					InternalCopyFrom(ParameterInfo);
				}
			}

			return base.SaveAsync(token);
		}

		protected override void AfterSave(SelroLia.DOCs.Data.ParameterInfo parameterInfo, bool isAdded)
		{
			// Only an existing extended parameter that has a group is processed after saving.
			if (ParameterGroup == null || !(ParameterInfo is SelroLia.DOCs.Model.Internal.Structure.ExtendedParameterInfo extendedParameterInfo))
			{
				return;
			}

			int id = ParameterGroup.Id;

			if (extendedParameterInfo.HasAnyAlias)
			{
				foreach (ExtendedParameterReferenceLink alias in extendedParameterInfo.Aliases)
				{
					// Only aliases pointing to this builder's group are added. Each replaces any
					// group parameter with the same Guid, so repeated saves do not add duplicates.
					if (alias.GroupId == id)
					{
						ParameterInfo aliasedParameter = BuildAliasedParameterInfo(ParameterInfo, alias);
						ParameterInfo oldInfo = ParameterGroup.Parameters.FirstOrDefault(parameter => parameter.Guid == aliasedParameter.Guid);
						if (oldInfo != null)
						{
							ParameterGroup.RemoveParameter(oldInfo);
						}

						ParameterGroup.AddParameter(aliasedParameter);
					}
				}
			}

			// A one-to-one table group refreshes its master group's lists, and then every class in
			// the group's class tree is refreshed.
			if (ParameterGroup.IsTableOneToOne)
			{
				ParameterGroup.MasterGroup.RefreshOneToOneParameters();
			}

			ClassTree classes = ParameterGroup.Classes;
			if (classes != null)
			{
				foreach (ClassObject classObject in classes.AllClasses)
				{
					classObject.RefreshOneToOneParameters();
				}
			}
		}

		#region Работга с alias параметрами.

		public bool IsAliasesEditable => Aliases.IsEditable;

		public bool IsAliasesEditableList => Aliases.IsEditableList;

		public bool CanAddAliases => Aliases.CanAdd;

		public bool CanEditAliases => Aliases.CanEdit;

		public bool CanDeleteAliases => Aliases.CanDelete;

		public bool CanEditAliasesList => Aliases.CanEditList;

		/// <summary>
		/// The group-based overloads check their arguments and go through CreateAlias, which also
		/// puts the aliased parameter into one-to-one lists. The id-based overload only records the
		/// link.
		/// </summary>
		public ExtendedParameterReferenceLink AddAlias(ParameterInfo parameter, ParameterGroup group, ClassObject classObject, string alias, string comment = "")
		{
			ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			return CreateAlias(parameter, group, classObject, alias, comment);
		}

		public ExtendedParameterReferenceLink AddAlias(ParameterInfo parameter, ParameterGroup group, string alias, string comment = "")
		{
			ParameterInfoValidator.ThrowIfNotExtendedAndIsAliasParameter(parameter);

			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			return CreateAlias(parameter, group, null, alias, comment);
		}

		public ExtendedParameterReferenceLink AddAlias(ParameterInfo parameter, int groupId, int classId, string alias, string comment = "")
		{
			ExtendedParameterReferenceLink alias2 = Aliases.AddAlias(parameter, groupId, classId, alias, comment);
			// A null result means the list added nothing, and the builder is then not marked
			// modified.
			if (alias2 == null)
			{
				return null;
			}

			SetModified();

			return alias2;
		}

		public static ParameterInfo BuildAliasedParameterInfo(ParameterGroup group, ExtendedParameterReferenceLink aliasInfo)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (aliasInfo == null)
			{
				throw new ArgumentNullException(nameof(aliasInfo));
			}

			return new AliasedParameterInfo(group, aliasInfo);
		}

		/// <summary>
		/// Builds an aliased view over a master parameter's source, using the master's connection.
		/// </summary>
		public static ParameterInfo BuildAliasedParameterInfo(ParameterInfo masterParameter, ExtendedParameterReferenceLink aliasInfo)
		{
			if (masterParameter == null)
			{
				throw new ArgumentNullException(nameof(masterParameter));
			}

			if (!masterParameter.IsExtended)
			{
				throw new InvalidOperationException("'" + masterParameter.Name + "' is not extended parameter. Extended parameter required");
			}

			// A virtual parameter is itself an alias, so it cannot serve as a master.
			if (masterParameter.IsVirtual)
			{
				throw new InvalidOperationException("'" + masterParameter.Name + "' is aliased parameter. Extended parameter required");
			}

			if (aliasInfo == null)
			{
				throw new ArgumentNullException("aliasInfo");
			}

			SelroLia.DOCs.Data.ParameterInfo source = masterParameter.Source;

			ServerConnection connection = masterParameter.Connection;

			// The master's own group is preferred; the link's group is used only when the master
			// has none.
			ParameterGroup group = masterParameter.Group ?? aliasInfo.ParameterGroup;

			return new AliasedParameterInfo(connection, group, source, aliasInfo);
		}

		/// <summary>
		/// Each edit goes through Aliases, so it changes the existing parameter's list when there
		/// is one. It marks the builder modified so that Save re-copies the list.
		/// </summary>
		public void UpdateAlias(int index, string alias)
		{
			Aliases.UpdateAlias(index, alias);
			SetModified();
		}

		public void UpdateComment(int index, string comment)
		{
			Aliases.UpdateComment(index, comment);
			SetModified();
		}

		public void UpdateAlias(int index, ExtendedParameterReferenceLink alias)
		{
			Aliases.UpdateAlias(index, alias);
			SetModified();

		}

		public void DeleteAlias(int index)
		{
			Aliases.DeleteAlias(index);
			SetModified();
		}

		public void SetAliases(System.Collections.Generic.IEnumerable<ExtendedParameterReferenceLink> aliases)
		{
			Aliases.SetAliases(aliases);
			SetModified();
		}

		public ParameterInfo FindAliasParameterInfo(string aliasToFind, ParameterGroup group)
		{
			// Matches an extended and virtual entry whose name equals the text exactly, and
			// returns null when none matches.
			return group.OneToOneParameters.FirstOrDefault(delegate(ParameterInfo p)
			{
				if (p.IsExtended && p.IsVirtual)
				{
					return p.Name == aliasToFind;
				}

				return false;
			});
		}

		/// <summary>
		/// The group and class overloads check their arguments and then search by ids on Aliases.
		/// </summary>
		public ExtendedParameterReferenceLink FindAlias(string aliasToFind, ParameterGroup group)
		{
			ParameterGroupValidator.ThrowIfParameterGroupIsNull(group);

			return FindAlias(aliasToFind, group.Id);
		}

		public ExtendedParameterReferenceLink FindAlias(string aliasToFind, ParameterGroup group, ClassObject classObject)
		{
			ParameterGroupValidator.ThrowIfParameterGroupIsNull(group);

			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));

			return FindAlias(aliasToFind, group.Id, classObject.Id);
		}

		public ExtendedParameterReferenceLink FindAlias(string aliasToFind, int groupId)
		{
			return Aliases.FindAlias(aliasToFind, groupId);
		}

		public ExtendedParameterReferenceLink FindAlias(string aliasToFind, int groupId, int classId)
		{
			return Aliases.FindAlias(aliasToFind, groupId, classId);
		}

		public bool ContainsAlias(string aliasToFind, int groupId, int classId)
		{
			return Aliases.ContainsAlias(aliasToFind, groupId, classId);
		}

		private ExtendedParameterReferenceLink CreateAlias(ParameterInfo parameter, ParameterGroup group, ClassObject classObject,
			string alias, string comment)
		{
			// A missing class is stored as class id 0.
			ExtendedParameterReferenceLink referenceLink = Aliases.AddAlias(parameter, group.Id, classObject != null ? classObject.Id : 0, alias, comment);

			// When the list refuses the alias, the builder and the lists are left untouched.
			if(referenceLink == null)
				return null;
			
            SetModified();

			ServerConnection serverConnection = group.Connection;

			SelroLia.DOCs.Data.ParameterInfo source = parameter.Source;

			// The aliased parameter uses the group's connection over the parameter's source. It is
			// added to the group's list and, when a class is given, to the class's list, so it
			// appears before any save.
			AliasedParameterInfo info = new AliasedParameterInfo(serverConnection, group, source, referenceLink);

			group.OneToOneParameters.Add(info);
			classObject?.OneToOneParameters.Add(info);

			return referenceLink;
		}

		#endregion
	}
}
