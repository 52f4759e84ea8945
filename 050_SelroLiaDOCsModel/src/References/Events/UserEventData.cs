/*
 * Holds the settings of one button that runs a user event: its texts, menu position, display mode,
 * icons, enable and visible filters, and a per-user allow or deny list. Every property setter that
 * sees a changed value calls SetModified, which flags the owning Event as modified and drops its
 * cached button data. Each icon is kept both as an IconImage and as bytes, and each form is built
 * lazily from the other. The user list is written to XML as GUIDs, and OnDeserialization must run
 * with a connection after reading to turn the stored ids back into user objects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Events
{
	public static class PositionInMenuExtensions
	{
		/// <summary>
		/// Returns the localized caption for each defined position. A value outside the enum, such
		/// as a cast integer, throws NotSupportedException with the enum's string form, so any new
		/// PositionInMenu member needs its own case here.
		/// </summary>
		public static String GetName(this UserEventButtonInfo.PositionInMenu positionInMenu)
		{
			switch (positionInMenu)
			{
				case UserEventButtonInfo.PositionInMenu.BeforeOperationCommands:
					return Strings.Texts.UserEventFirstInOperationsPosition;

				case UserEventButtonInfo.PositionInMenu.AfterOperationCommands:
					return Strings.Texts.UserEventLastInOperationsPosition;

				case UserEventButtonInfo.PositionInMenu.BeforeCommands:
					return Strings.Texts.UserEventFirstInMenuPosition;

				case UserEventButtonInfo.PositionInMenu.AfterCommands:
					return Strings.Texts.UserEventLastInMenuPosition;

				case UserEventButtonInfo.PositionInMenu.PropertyDialogBeforeCommands:
					return Strings.Texts.UserEventFirstInDialogToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.PropertyDialogAfterCommands:
					return Strings.Texts.UserEventLastInDialogToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.PropertyPanelBeforeCommands:
					return Strings.Texts.UserEventFirstInPanelToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.PropertyPanelAfterCommands:
					return Strings.Texts.UserEventLastInPanelToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.AfterAdditionalCommands:
					return Strings.Texts.UserEventInOperationsAdvancedMenu;

				case UserEventButtonInfo.PositionInMenu.ToolbarBeforeCommands:
					return Strings.Texts.UserEventFirstInToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.TooolbarAfterCommands:
					return Strings.Texts.UserEventLastInToolbarPosition;

				case UserEventButtonInfo.PositionInMenu.MenuBeforeCommands:
					return Strings.Texts.UserEventStartInMenuPosition;

				case UserEventButtonInfo.PositionInMenu.MenuAfterCommands:
					return Strings.Texts.UserEventEndInMenuPosition;

				default:
					throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(positionInMenu));
			}
		}
	}

	public class UserEventButtonInfo : ICloneable
	{
		/// <summary>
		/// Position uses the first member, BeforeOperationCommands (value 0), both as the field's
		/// default and as its DefaultValue, so the XML serializer leaves the attribute out for a
		/// new button.
		/// </summary>
		public enum PositionInMenu
		{
			BeforeOperationCommands,
			AfterOperationCommands,
			BeforeCommands,
			AfterCommands,
			PropertyDialogBeforeCommands,
			PropertyDialogAfterCommands,
			PropertyPanelBeforeCommands,
			PropertyPanelAfterCommands,
			AfterAdditionalCommands,
			ToolbarBeforeCommands,
			TooolbarAfterCommands,
			MenuBeforeCommands,
			MenuAfterCommands
		}

		public UserEventButtonInfo()
		{
		}

		/// <summary>
		/// A null source leaves every field at its default. Strings, arrays, icons and the user
		/// list are copied by reference, so the copy shares them with the source; only the two
		/// filters are cloned. Event is copied too, so later changes to the copy also mark the
		/// source's event as modified.
		/// </summary>
		public UserEventButtonInfo(UserEventButtonInfo source)
		{
			if (source == null)
				return;

			this.Event = source.Event;

			this._text = source._text;
			this._hint = source._hint;
			this._validateMethod = source._validateMethod;

			this._menuCaption = source._menuCaption;
			this._shortcutKeys = source._shortcutKeys;

			this._position = source._position;
			this._commandDisplayMode = source._commandDisplayMode;

			this._iconBytes = source._iconBytes;
			this._icon = source._icon;
			this._popupIconBytes = source._popupIconBytes;
			this._popupIcon = source._popupIcon;

			this._editObject = source._editObject;
			this._executeForEachObject = source._executeForEachObject;
			this._allowedForUsers = source._allowedForUsers;
			this._xmlUsers = source._xmlUsers;
			this._xmlUsersIds = source._xmlUsersIds;
			this._users = source._users;

			if (source._filterEnable != null)
				this._filterEnable = source._filterEnable.Clone();
			if (source._filterVisible != null)
				this._filterVisible = source._filterVisible.Clone();
		}

		private PositionInMenu _position;
		private CommandDisplayMode _commandDisplayMode;
		/// <summary>
		/// Each icon lives in two forms, bytes and decoded image. The setters clear the other form,
		/// and the getters rebuild it on demand.
		/// </summary>
		private byte[] _iconBytes;
		private IconImage _icon;
		private byte[] _popupIconBytes;
		private IconImage _popupIcon;
		private Filter _filterEnable;
		private Filter _filterVisible;
		private String _text = string.Empty;
		private String _menuCaption = string.Empty;
		private String _hint = string.Empty;
		private String _validateMethod = string.Empty;
		private String _shortcutKeys = string.Empty;
		private bool _editObject = true;
		private bool _executeForEachObject = true;
		private bool _allowedForUsers = true;
		/// <summary>
		/// _users is the resolved list. _xmlUsers and _xmlUsersIds hold the raw ids read from XML
		/// until OnDeserialization resolves them.
		/// </summary>
		private UserReferenceObject[] _users;
		private int[] _xmlUsers;
		private Guid[] _xmlUsersIds;

		[XmlIgnore]
		public UserEvent Event { get; internal set; }

		/// <summary>
		/// Текст кнопки. Если пустой, используется заголовок самого пользовательского события.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public String Text
		{
			get
			{
				return this._text;
			}
			set
			{
				// The comparison skips SetModified when the same text is assigned again, so the
				// event is not flagged as modified without a change.
				if (this.Text != value)
				{
					this.SetModified();
					this._text = value;
				}
			}
		}

		/// <summary>
		/// Надпись для пункта подменю from "Additional commands" в контекстеном меню
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public String MenuCaption
		{
			get
			{
				return this._menuCaption;
			}
			set
			{
				if (this._menuCaption != value)
				{
					this.SetModified();
					this._menuCaption = value;
				}
			}
		}

		/// <summary>
		/// Текст подсказки к кнопке.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public String Hint
		{
			get
			{
				return this._hint;
			}
			set
			{
				if (this.Hint != value)
				{
					this.SetModified();
					this._hint = value;
				}
			}
		}

		/// <summary>
		/// Имя метода, проверяющего возможность обработки события для выделенных объектов.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public String ValidateMethod
		{
			get
			{
				return this._validateMethod;
			}
			set
			{
				if (this.ValidateMethod != value)
				{
					this.SetModified();
					this._validateMethod = value;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String ShortcutKeys
		{
			get
			{
				return this._shortcutKeys;
			}
			set
			{
				if (this.ShortcutKeys != value)
				{
					this.SetModified();
					this._shortcutKeys = value;
				}
			}
		}

		/// <summary>
		/// The filters are compared by reference, so assigning a different Filter instance with the
		/// same content still marks the event as modified.
		/// </summary>
		public Filter FilterEnable
		{
			get
			{
				return this._filterEnable;
			}
			set
			{
				if (!ReferenceEquals(this._filterEnable, value))
				{
					this.SetModified();
					this._filterEnable = value;
				}
			}
		}

		public Filter FilterVisible
		{
			get
			{
				return this._filterVisible;
			}
			set
			{
				if (!ReferenceEquals(this._filterVisible, value))
				{
					this.SetModified();
					this._filterVisible = value;
				}
			}
		}

		/// <summary>
		/// Определяет положение кнопки в меню.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(PositionInMenu.BeforeOperationCommands)]
		public PositionInMenu Position
		{
			get
			{
				return this._position;
			}
			set
			{
				if (this.Position != value)
				{
					// The check runs only when the value differs from the current one. For
					// example, (PositionInMenu)42 throws an ArgumentException with a localized
					// message and leaves the state unchanged.
					if (!Enum.IsDefined(typeof(PositionInMenu), value))
						throw new ArgumentException(String.Format(Strings.Messages.WrongUserEventButtonPosition, value), nameof(value));

					this.SetModified();
					this._position = value;
				}
			}
		}

		/// <summary>
		/// Определяет используется ли кнопка в интерфейсе.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(CommandDisplayMode.IconCaption)]
		public CommandDisplayMode DisplayMode
		{
			get
			{
				return this._commandDisplayMode;
			}
			set
			{
				if (this._commandDisplayMode != value)
				{
					this.SetModified();
					this._commandDisplayMode = value;
				}
			}
		}

		/// <summary>
		/// Блокировать объекты во время выполнения макроса.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public bool EditObject
		{
			get
			{
				return this._editObject;
			}
			set
			{
				if (this._editObject != value)
				{
					this.SetModified();
					this._editObject = value;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool AllowedForUsers
		{
			get
			{
				return this._allowedForUsers;
			}
			set
			{
				if (this._allowedForUsers != value)
				{
					this.SetModified();
					this._allowedForUsers = value;
				}
			}
		}

		[XmlArray("Users")]
		[DefaultValue((String)null)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int[] XmlUsers
		{
			// The getter returns null, so this legacy integer list is read from XML but never
			// written back; users are saved through XmlUsersIds instead.
			get
			{
				return null;
			}
			set
			{
				if (this._xmlUsers != value)
				{
					this.SetModified();

					// Clearing _users makes the user list wait for OnDeserialization, which
					// resolves these integer ids.
					this._xmlUsers = value;
					this._users = null;
				}
			}
		}

		[XmlArray("UsersIds")]
		[DefaultValue((String)null)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid[] XmlUsersIds
		{
			get
			{
				// Derived from the resolved users, not from _xmlUsersIds. The result is null while
				// _users is null, so ids read but not yet resolved are not written out again.
				return this._users?.Select(u => u.Guid).ToArray();
			}
			set
			{
				if (this._xmlUsersIds != value)
				{
					this.SetModified();

					this._xmlUsersIds = value;
					this._users = null;
				}
			}
		}

		[XmlIgnore]
		public UserReferenceObject[] Users
		{
			get
			{
				return this._users;
			}
			set
			{
				if (this._users != value)
				{
					this.SetModified();

					// Assigning resolved users clears the legacy integer ids.
					this._users = value;
					this._xmlUsers = null;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool ExecuteForEachObject
		{
			get
			{
				return this._executeForEachObject;
			}
			set
			{
				if (this._executeForEachObject != value)
				{
					this.SetModified();
					this._executeForEachObject = value;
				}
			}
		}

		[XmlIgnore]
		public IconImage Icon
		{
			get
			{
				// The image is decoded once and then cached. If decoding throws, the exception is
				// swallowed and the bytes are dropped, so later calls return null without trying
				// again.
				if (this._icon == null && this._iconBytes != null)
				{
					try
					{
						this._icon = IconImage.GetIconImage(this._iconBytes);
					}
					catch
					{
						this._iconBytes = null;
					}
				}
				return this._icon;
			}
			set
			{
				if (!ReferenceEquals(this._icon, value))
				{
					this.SetModified();

					this._icon = value;
					this._iconBytes = null;
				}
			}
		}

		[XmlIgnore]
		public IconImage PopupIcon
		{
			get
			{
				if (this._popupIcon == null && this._popupIconBytes != null)
				{
					try
					{
						this._popupIcon = IconImage.GetIconImage(this._popupIconBytes);
					}
					catch
					{
						this._popupIconBytes = null;
					}
				}
				return this._popupIcon;
			}
			set
			{
				if (!ReferenceEquals(this._popupIcon, value))
				{
					this.SetModified();

					this._popupIcon = value;
					this._popupIconBytes = null;
				}
			}
		}

		[XmlElement("Icon")]
		public byte[] IconBytes
		{
			get
			{
				// The bytes are produced from the image through GetServerValue and cached until
				// either form is set again.
				if (this._iconBytes == null && this._icon != null)
				{
					this._iconBytes = this._icon.GetServerValue();
				}
				return this._iconBytes;
			}
			set
			{
				// Arrays are compared by reference, so a new array with identical content still
				// counts as a change and clears the decoded image.
				if (this._iconBytes != value)
				{
					this.SetModified();
					this._iconBytes = value;
					this._icon = null;
				}
			}
		}

		[XmlElement("PopupIcon")]
		public byte[] PopupIconBytes
		{
			get
			{
				if (this._popupIconBytes == null && this._popupIcon != null)
				{
					this._popupIconBytes = this._popupIcon.GetServerValue();
				}
				return this._popupIconBytes;
			}
			set
			{
				if (this._popupIconBytes != value)
				{
					this.SetModified();
					this._popupIconBytes = value;
					this._popupIcon = null;
				}
			}
		}

		/// <summary>
		/// While Event is null, changes are not tracked anywhere. Otherwise the event is flagged
		/// and its _buttonData cache is cleared so it gets rebuilt from the new settings.
		/// </summary>
		private void SetModified()
		{
			if (this.Event != null)
			{
				this.Event.IsModified = true;
				this.Event._buttonData = null;
			}
		}

		public override int GetHashCode()
		{
			// Uses only Text, Hint and Position, which Equals also compares, so buttons that are
			// equal get equal hash codes.
			return this.Text.GetHashCode() ^ this.Hint.GetHashCode() ^ this.Position.GetHashCode();
		}

		/// <summary>
		/// Compares the owning event, the three texts, the position and the icon instance. Reading
		/// Icon can decode the icon bytes as a side effect. Filters, users, display mode and icon
		/// bytes are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			UserEventButtonInfo button = obj as UserEventButtonInfo;

			return button != null &&
				this.Event == button.Event &&
				this.Text == button.Text &&
				this.MenuCaption == button.MenuCaption &&
				this.Hint == button.Hint &&
				this.Position == button.Position &&
				ReferenceEquals(this.Icon, button.Icon);
		}

		/// <summary>
		/// AllowedForUsers is the default answer, and the users in Users are exceptions that flip
		/// it. Groups are expanded into their members. For example, with AllowedForUsers true and
		/// Users = [user 5, a group containing 7], user 7 gets false and user 9 gets true. An empty
		/// or null list, or a userId of 0 or less, returns the default.
		/// </summary>
		public bool AllowedForUser(int userId)
		{
			if (this.Users == null || this.Users.Length == 0 || userId <= 0)
				return this.AllowedForUsers;

			foreach (UserReferenceObject user in this.Users)
			{
				if (user.IsGroup)
				{
					if (user.GetAllInternalUsers(false).FirstOrDefault(u => u.Id == userId) != null)
						return !this.AllowedForUsers;
				}
				else
				{
					if (user.Id == userId)
						return !this.AllowedForUsers;
				}
			}

			return this.AllowedForUsers;
		}

		internal void OnDeserialization(ServerConnection connection)
		{
			// GUIDs take priority over the legacy integer ids. Find results are filtered with
			// OfType, so entries that are not UserReferenceObject are dropped.
			if (this._xmlUsersIds != null)
			{
				this._users = connection.References.Users.Find(this._xmlUsersIds).OfType<UserReferenceObject>().ToArray();
			}
			else if (this._xmlUsers != null)
			{
				this._users = connection.References.Users.Find(this._xmlUsers).OfType<UserReferenceObject>().ToArray();
			}
			else
			{
				// With no stored ids, the list becomes empty rather than null, so XmlUsersIds then
				// writes an empty array.
				this._users = Array.Empty<UserReferenceObject>();
			}
		}

		public object Clone()
		{
			// Goes through the copy constructor, so the clone shares the source's Event, arrays
			// and icons, and gets its own copies of the filters.
			return new UserEventButtonInfo(this);
		}
	}
}
