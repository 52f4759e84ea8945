/*
 * Builds or edits a link group that joins a master group to a slave group. It can wrap an existing
 * link, create a new link under a master for a class, or copy the settings of another link. Each
 * setter writes to Data and marks the builder modified only when the value actually changes. The
 * slave group, and moves from or to AnyReference, are locked once the link is saved. Saving a new
 * link from a reference master to a slave whose activity status is not Normal also registers a
 * swapped mirror link under the slave group.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Model.Internal.Structure;

using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class LinkGroupBuilder : ParameterGroupBuilderBase
	{
		/// <summary>
		/// Kept in step with Data.SlaveGroupId by the SlaveGroup setter.
		/// </summary>
		private ParameterGroup _slaveGroup;

        public LinkGroupBuilder(ParameterGroup group)
			: base(group)
		{
			if (!group.IsLinkGroup)
				throw new ArgumentException(@"group");

			_slaveGroup = group.SlaveGroup;
		}

		public LinkGroupBuilder(ParameterGroup masterGroup, ClassObject classObject)
			: base(ParameterGroupType.Link, masterGroup, classObject)
		{
			// The master must be a reference, a one-to-many table or a hierarchy table.
			if (!masterGroup.IsReference && !masterGroup.IsTableOneToMany && !masterGroup.IsHierarchyTable)
				throw new ArgumentException(@"masterGroup");
		}

		public LinkGroupBuilder(ParameterGroup masterGroup, ClassObject linkClass, ParameterGroup sourceLink)
			: this(masterGroup, linkClass)
		{
			if (sourceLink == null)
				throw new ArgumentNullException(nameof(sourceLink));

			if (!sourceLink.IsLinkGroup)
				throw new ArgumentException(@"sourceLink");

			// LinkType is copied before SlaveGroup because the SlaveGroup setter checks the
			// current LinkType. The raw caption copied last overrides any caption built by the
			// name setters.
			LinkType = sourceLink.LinkType;
			LinkVisibility = sourceLink.LinkVisibility;

			SlaveGroup = sourceLink.SlaveGroup;
			Comment = sourceLink.Comment;
			Data.Caption = sourceLink.Source.Caption;
		}

	    public override void Save()
	    {
		    // IsAdded is read before SaveData, so the mirror decision uses the state from before
		    // saving.
		    bool isAddAndSwap = IsAdded;

			Data.NormalizeCaption();

			SaveData();

			// The mirror is added only for a new link whose master is a reference and whose slave
			// group exists and is not in Normal status.
			if (isAddAndSwap && SlaveGroup != null && SlaveGroup.ActivityStatus != GroupActivityStatus.Normal && MasterGroup.IsReference)
            {
				SetLinkIsSwapped();
			}
        }

	    public override async Task SaveAsync(CancellationToken token = default(CancellationToken))
	    {
		    bool isAdded = IsAdded;

			Data.NormalizeCaption();

			await SavaDataAsync(token).ConfigureAwait(false);

			if (isAdded && SlaveGroup != null && SlaveGroup.ActivityStatus != GroupActivityStatus.Normal && MasterGroup.IsReference)
            {
				SetLinkIsSwapped();
			}
        }

	    private void SetLinkIsSwapped()
	    {
		    // Works on a clone, so the builder's own Data keeps Swapped unchanged.
		    SelroLia.DOCs.Data.ParameterGroup data = (SelroLia.DOCs.Data.ParameterGroup)Data.Clone();
		    data.Swapped = true;

		    ParameterGroup link = new ParameterGroup(Connection, data);
		    ((ParameterGroupManager)link).Initialize();
		    
		    // Master and slave are reversed in the mirror, which is then registered as a slave
		    // group of the real slave.
		    link.MasterGroup = SlaveGroup;
		    link.SlaveGroup = MasterGroup;

		    SlaveGroup.AddSlaveGroup(link);
		}

		/// <summary>
		/// The caption is "master&lt;-&gt;slave", or "slave&lt;-&gt;master" when swapped. For
		/// AnyReference it is just the master name. For example, "Orders" with slave "Clients"
		/// gives "Orders&lt;-&gt;Clients". The value is trimmed after the comparison, with null
		/// becoming empty.
		/// </summary>
		public string MasterName
		{
			get => Data.GetCaption();
			set
			{
                if (value != MasterName)
				{
					value = value == null ? string.Empty : value.Trim();
					if (LinkType == LinkType.AnyReference)
					{
						Data.Caption = value;
					}
					else if (!Data.Swapped)
					{
						Data.Caption = value + "<->" + SlaveName;
					}
					else
					{
						Data.Caption = SlaveName + "<->" + value;
					}

					SetModified();
				}
			}
		}

		public string SlaveName
		{
			get => Data.GetSecondCaption();
			set
			{
				if (value != SlaveName)
                {
					value = value == null ? string.Empty : value.Trim();
					// Only checked once the value differs, so assigning the current name to an
					// AnyReference link does not throw.
					if (LinkType == LinkType.AnyReference)
					{
						throw new NotSupportedException();
					}

					if (!Data.Swapped)
					{
						Data.Caption = MasterName + "<->" + value;
					}
					else
					{
						Data.Caption = value + "<->" + MasterName;
					}

					SetModified();
				}
			}
		}

		public ParameterGroup SlaveGroup
		{
			get => _slaveGroup;
			set
			{
				if (SlaveGroup != value)
				{
					if (LinkType == LinkType.AnyReference)
					{
						throw new NotSupportedException();
					}

					// Only a link that has not been saved yet can change its slave group.
					if (!IsAdded)
						throw new InvalidOperationException(Messages.CannotChangeLinkedGroup);

					if (value != null)
					{
						if (!value.IsReference && !value.IsTableOneToMany && !value.IsHierarchyTable)
						{
							throw new ArgumentException(@"value");
						}

						// A one-to-many slave must be one of the one-to-many tables of the
						// master's reference group.
						if (value.IsTableOneToMany && MasterGroup.ReferenceGroup.FindOneToManyTable(value.Id) == null)
						{
							throw new ArgumentException(@"value");
						}
					}

					_slaveGroup = value;
					// A null slave is stored as id 0.
					Data.SlaveGroupId = _slaveGroup == null ? 0 : _slaveGroup.Id;

					SetModified();
				}
			}
		}

		public bool Swapped
		{
			get => Data.Swapped;
		}

		public LinkType LinkType
		{
			get => (LinkType)Data.GetLinkType();
			set
			{
				if (LinkType != value)
                {
					// A saved link cannot move from or to AnyReference, while other type changes
					// are allowed; a new link may take any type.
					if (!IsAdded)
					{
						if (LinkType == LinkType.AnyReference)
						{
							throw new NotSupportedException(Messages.CannotChangeLink);
						}

						if (value == LinkType.AnyReference)
						{
							throw new NotSupportedException(Messages.CannotConvertLink);
						}
					}

					Data.SetLinkType((SelroLia.DOCs.Data.LinkType)value);
					SetModified();
				}
			}
		}

		public LinkVisibility LinkVisibility
		{
			get => (LinkVisibility)Data.GetLinkVisibility();
			set
			{
				if (LinkVisibility != value)
                {
					Data.SetLinkVisibility((SelroLia.DOCs.Data.LinkVisibility)value);
					SetModified();
				}
			}
		}

		public AccessRightsMode CheckAccess
		{
			get => (AccessRightsMode) Data.CheckAccess;
			set
			{
				if (CheckAccess != value)
                {
					// Stored in Data as an int.
					Data.CheckAccess = (int) value;
					SetModified();
				}
			}
		}

		public LinkRequired LinkRequired
		{
			get => Data.GetLinkRequired();
			set
			{
				if (LinkRequired != value)
                {
					Data.SetLinkRequired(value);
					SetModified();
				}
			}
		}

		public string SelectionPath
		{
			get => Data.SelectionPath;
			set
			{
				if(SelectionPath == value)
					return;

				// Null is stored as an empty string.
				Data.SelectionPath = value ?? string.Empty;

				SetModified();
			}
		}

		public bool DoubleDirection
		{
			get => Data.DoubleDirectionLink;
			set
			{
				if(DoubleDirection == value)
					return;

				// Double direction can be turned on only when the master and slave groups compare
				// equal.
				if (value && MasterGroup != SlaveGroup)
				{
					throw new InvalidOperationException();
				}

				Data.DoubleDirectionLink = value;

				SetModified();
			}
		}

		public bool SupportsVersions
		{
			get => Data.SupportsDesktop;
			set
			{
				if(SupportsVersions == value)
					return;

				// SupportsVersions is kept in Data.SupportsDesktop.
				Data.SupportsDesktop = value;

				SetModified();
			}
		}

		public bool IsAsymmetricLink
		{
			get => Data.IsAsymmetricLink;
			set
			{
				if(IsAsymmetricLink == value)
					return;

				// Turning the flag off on a saved asymmetric link asks the server and throws if
				// the server reports the link as already asymmetric. Turning it on is never
				// checked.
				if (!IsAdded && IsAsymmetricLink && IsLinkAlreadyAssymetric())
				{
					throw new NotSupportedException(Messages.CannotChangeAsymmetricLinkSupport);
				}

				Data.IsAsymmetricLink = value;

				SetModified();
			}
		}

		public string SearchQueryLinkFilter
		{
			get => Data.SearchQueryLinkFilter;
			set
			{
				if(SearchQueryLinkFilter == value)
					return;

				Data.SearchQueryLinkFilter = value;

				SetModified();
			}
		}

		public string SearchQueryLinkPathToFilter
		{
			get => Data.SearchQueryLinkPathToFilter;
			set
			{
				if(SearchQueryLinkPathToFilter == value)
					return;

				Data.SearchQueryLinkPathToFilter = value;

				SetModified();
			}
		}

		private bool IsLinkAlreadyAssymetric()
		{
			// Server check keyed by this link group's id, with null as the second argument.
			return Connection.Server.IsLinkAlreadyAssymetric(ParameterGroup.Id, null);
		}

		protected override void Validate()
		{
			ValidateSlaveReference();
		}

		/// <summary>
		/// Same check as Validate, completing synchronously.
		/// </summary>
		protected override ValueTask ValidateAsync(CancellationToken token = default(CancellationToken))
		{
			ValidateSlaveReference();

			return new ValueTask();
		}

		private void ValidateSlaveReference()
		{
			// Every link type except AnyReference needs a slave group.
			if (_slaveGroup == null && LinkType != LinkType.AnyReference)
			{
				throw new InvalidOperationException(Messages.SlaveReferenceIsNullError);
			}
		}
	}
}
