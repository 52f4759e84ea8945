/*
 * Represents a user-defined event of a parameter group and saves it to or deletes it from the
 * server. A new event starts with Id 0 and a fresh Guid, so IsAdded is true; a loaded event keeps
 * its server key and holds its button as raw XML in _buttonData until Button is first read.
 * Changes to Name, to Button, or (through SetModified) to the button's own properties mark the
 * event modified and drop _buttonData, so Save and SaveAsync serialize the button again before
 * sending. Saving a new event adds it to the owning collection and re-sorts it, and deleting
 * removes it and resets Id to 0. Marking the event modified and deleting both require the
 * macro-development license.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References .Events;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using Data = SelroLia.DOCs.Data;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Представляет пользовательское событие.
	/// </summary>
	[PdmResource("References_Events_UserEventText", typeof(Texts))]
	public class UserEvent : ParameterGroupEvent
	{
		/// <summary>
		/// Creates an unsaved event; throws ArgumentNullException without a collection and
		/// InvalidOperationException when the connection lacks the macro-development license.
		/// </summary>
		public UserEvent(EventCollection events)
            : base(0, String.Empty, Guid.NewGuid())
		{
			this.Events = events ?? throw new ArgumentNullException(nameof(events));

			if (!events.Handlers.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(Strings.Messages.NoLicenseToEditEvents);
		}

		/// <summary>
		/// Builds an event from server data without a license check, so loading works without the
		/// license; the button XML stays unparsed until Button is read.
		/// </summary>
		internal UserEvent(EventCollection events, Data.ParameterGroupEvent source)
			: base(source.Key.Id, source.Name, source.Key.Guid)
		{
			this.Events = events;

			this._buttonData = source.ButtonData;
		}

		/// <summary>
		/// Serialized button XML; set to null once it is parsed or after any change, and Save
		/// rebuilds it from _button when it is null or empty.
		/// </summary>
		internal string _buttonData;
		private UserEventButtonInfo _button;
		private bool _isModified;

		public EventCollection Events { get; }

		public new String Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				if (Name != value)
				{
					// IsModified is set before the name changes, so a missing license throws and
					// leaves the old name in place.
					this.IsModified = true;
					base.Name = value;
				}
			}
		}

		public UserEventButtonInfo Button
		{
			get
			{
				// The XML is parsed at most once: the finally block clears _buttonData whether or
				// not parsing succeeds, so a failed parse leaves Button null and is not retried.
				if (this._button == null && !string.IsNullOrEmpty(this._buttonData))
				{
					try
					{
						this._button = XmlSerializerManager.Deserialize<UserEventButtonInfo>(this._buttonData, this.Events.Handlers.ParameterGroup.Connection, true);
						this._button.OnDeserialization(this.Events.Handlers.ParameterGroup.Connection);
						// Linking the button back to this event lets its setters mark this event
						// modified through SetModified.
						this._button.Event = this;
					}
					catch
					{
					}
					finally
					{
						this._buttonData = null;
					}
				}
				return this._button;
			}
			set
			{
				// Reading this.Button first forces any pending parse, so the comparison uses the
				// current button; UserEventButtonInfo.Equals decides what counts as a change.
				if (!Object.Equals(this.Button, value))
				{
					this.IsModified = true;

					if (value == null || value.Event == this)
					{
						this._button = value;
					}
					else
					{
						// A button owned by another event is cloned and re-pointed here, so one
						// button instance is not shared between two events.
						this._button = (UserEventButtonInfo)value.Clone();
						this._button.Event = this;
					}

					this._buttonData = null;
				}
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsAdded
		{
			// Id 0 marks an event not yet saved, including one reset by a successful Delete.
			get { return this.Id == 0; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsModified
		{
			get
			{
				return this._isModified;
			}
			internal set
			{
				// Only setting the flag to true checks the license; clearing it never throws.
				if (value)
				{
					if (!this.Events.Handlers.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
						throw new InvalidOperationException(Strings.Messages.NoLicenseToEditEvents);
				}

				this._isModified = value;
			}
		}

		public bool Save()
		{
			// An existing, unchanged event has nothing to send, so the server is not called.
			if (!this.IsModified && !this.IsAdded)
				return false;

			// Serializes only when the cached XML was dropped; both filters are switched to Guid
			// serialization mode first so they are written by Guid.
			if (this._button != null && string.IsNullOrEmpty(this._buttonData))
			{
				if (this._button.FilterEnable != null)
				{
					this._button.FilterEnable.SerializationMode = ObjectSerializationMode.Guid;
				}

				if (this._button.FilterVisible != null)
				{
					this._button.FilterVisible.SerializationMode = ObjectSerializationMode.Guid;
				}

				this._buttonData = XmlSerializerManager.Serialize(this._button, this.Events.Handlers.ParameterGroup.Connection, true, true);
			}

			Data.ParameterGroupEvent serverEvent = new Data.ParameterGroupEvent
			{
				Key = new Data.GuidKey(this.Id, this.Guid),
				GroupId = this.Events.Handlers.ParameterGroup.Id,
				Name = this.Name ?? String.Empty,
				ButtonData = this._buttonData ?? String.Empty
			};

			// Example: a new event for which the server returns 42 gets Id 42, is added to
			// Events._events and the list is re-sorted; the result is true because resultId equals
			// Id.
			int resultId = this.Events.Handlers.ParameterGroup.Connection.Server.SaveUserEvent(serverEvent);

			if (this.IsAdded && resultId > 0)
			{
				this.Id = resultId;
				this.Events._events.Add(this);
				this.Events._events.Sort();
			}

			return resultId == this.Id;
		}

		/// <summary>
		/// Same steps as Save, with the server call awaited; after ConfigureAwait(false) the rest
		/// may run without the caller's synchronization context.
		/// </summary>
		public async ValueTask<bool> SaveAsync(CancellationToken token = default)
		{
			if (!this.IsModified && !this.IsAdded)
				return false;

			if (this._button != null && string.IsNullOrEmpty(this._buttonData))
			{
				if (this._button.FilterEnable != null)
				{
					this._button.FilterEnable.SerializationMode = ObjectSerializationMode.Guid;
				}

				if (this._button.FilterVisible != null)
				{
					this._button.FilterVisible.SerializationMode = ObjectSerializationMode.Guid;
				}

				this._buttonData = XmlSerializerManager.Serialize(this._button, this.Events.Handlers.ParameterGroup.Connection, true, true);
			}

			Data.ParameterGroupEvent serverEvent = new Data.ParameterGroupEvent
			{
				Key = new Data.GuidKey(this.Id, this.Guid),
				GroupId = this.Events.Handlers.ParameterGroup.Id,
				Name = this.Name ?? String.Empty,
				ButtonData = this._buttonData ?? String.Empty
			};

			int resultId = await this.Events.Handlers.ParameterGroup.Connection.Server.SaveUserEventAsync(serverEvent, token).ConfigureAwait(false);

			if (this.IsAdded && resultId > 0)
			{
				this.Id = resultId;
				this.Events._events.Add(this);
				this.Events._events.Sort();
			}

			return resultId == this.Id;
		}

		public bool Delete()
		{
			// An unsaved event has nothing on the server, so false is returned without a server
			// call.
			if (this.IsAdded)
				return false;

			if (!this.Events.Handlers.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(Strings.Messages.NoLicenseToEditEvents);

			// Local state changes only after the server confirms: removal from the collection,
			// handler notification, then Id reset to 0 so IsAdded is true again.
			if (this.Events.Handlers.ParameterGroup.Connection.Server.DeleteUserEvent(this.Id))
			{
				this.Events._events.Remove(this);
				this.Events.Handlers.OnEventDeleted(this);
				this.Id = 0;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same steps as Delete, with the server call awaited and cancellable through the token.
		/// </summary>
		public async ValueTask<bool> DeleteAsync(CancellationToken token = default)
		{
			if (this.IsAdded)
				return false;

			if (!this.Events.Handlers.ParameterGroup.Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(Strings.Messages.NoLicenseToEditEvents);

			if (await this.Events.Handlers.ParameterGroup.Connection.Server.DeleteUserEventAsync(this.Id, token).ConfigureAwait(false))
			{
				this.Events._events.Remove(this);
				this.Events.Handlers.OnEventDeleted(this);
				this.Id = 0;
				return true;
			}

			return false;
		}
	}
}
