/*
 * Describes a parameter whose values are generated rather than entered, wrapping a data-layer
 * GeneratedParameterInfo together with a server connection. Each constructor passes the source and
 * group to UserParameterInfo and stores the connection. One constructor resolves the group itself
 * through the connection's reference catalog. The overridden properties fix its behaviour: never
 * editable, indexable, not encrypted, always generated. Refresh and FixParameterState forward to
 * the base class and to a data-layer extension method.
 */
using System;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class GeneratedParameterInfo : UserParameterInfo
	{
        private readonly ServerConnection _connection;

        internal GeneratedParameterInfo(ServerConnection connection, ParameterGroup group)
			: base(group)
		{
            // The null check runs after the base constructor, so base(group) has already run when
            // a null connection throws ArgumentNullException.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

		public GeneratedParameterInfo(ServerConnection connection, SelroLia.DOCs.Data.GeneratedParameterInfo source, ParameterGroup group)
			: base(source, group)
		{
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            UpdateFromSource(source);
		}

		/// <summary>
		/// Used when no group object is at hand. The base receives null, and the group is looked up
		/// from source.GroupId. An id of 0 leaves Group unset.
		/// </summary>
		public GeneratedParameterInfo(ServerConnection connection, SelroLia.DOCs.Data.GeneratedParameterInfo source)
			: base(source, null)
		{
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            if (source.GroupId != 0)
			{
				ReferenceInfo group = connection.ReferenceCatalog.Find(source.GroupId);
				// Loads the description only when it is not yet loaded, so Group is assigned a
				// filled description without reloading one that is already present.
				if (!group.DescriptionLoaded)
				{
					group.RefreshDescription();
				}
				this.Group = group.Description;
			}
			UpdateFromSource(source);
		}

		public override ServerConnection Connection
		{
			get { return _connection; }
		}

		public override bool CanEdit
		{
			get { return false; }
		}

		public override bool CanBeIndexed
		{
			get { return true; }
		}

		public override bool Encrypted
		{
			get { return false; }
		}

		public override bool IsGenerated
		{
			get { return true; }
		}

		internal override void Refresh(global::SelroLia.DOCs.Data.ParameterInfo source)
		{
			base.Refresh(source);
			// The cast yields null when source is not the generated data type, so UpdateFromSource
			// then receives null.
			UpdateFromSource(source as global::SelroLia.DOCs.Data.GeneratedParameterInfo);
		}

		private void UpdateFromSource(global::SelroLia.DOCs.Data.GeneratedParameterInfo source)
		{
		}

		public override void FixParameterState()
		{
			global::SelroLia.DOCs.Data.ParameterInfoPropertiesStateExtension.FixParameterState(this.Source as global::SelroLia.DOCs.Data.GeneratedParameterInfo);
		}
	}
}
