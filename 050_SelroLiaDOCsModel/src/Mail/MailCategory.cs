/*
 * Represents one mail category on the client: a Guid identity, a server id that stays 0 until the
 * server assigns one, a name, an optional color and a public flag. A category is either created
 * fresh with a new Guid or built from server data. It is edited through setters that raise
 * IsModified only on a real change, turned back into server data by ToServer, and refreshed in
 * place by Update after a save.
 */
using System;
using System.Runtime.InteropServices;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.ShellExtension;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailCategory : GuidDomainObject
	{
		#region Constructors

		internal MailCategory( ServerConnection connection )
		{
			Connection = connection;
			guid = Guid.NewGuid();
		}

		internal MailCategory( ServerConnection connection, SelroLia.DOCs.Data.Mail.MailCategory data )
		{
			id = data.Key.Id;
			guid = data.Key.Guid;
			// Public categories are the ones stored with UserId 0. ToServer maps the flag back the
			// same way and uses the current client's user id otherwise.
			isPublic = data.UserId == 0;
			color = data.Color;
			name = data.Name;
			Connection = connection;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Fields

		private int id;
		private Guid guid;
		private bool isModified;
		private bool isPublic;
		private int? color;
		private string name;
		private IconImage icon;
		private bool iconLoaded;

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Properties

		public ServerConnection Connection { get; private set; }

		public IconImage Icon
		{
			get
			{
				// No color means no icon. The icon is built once: iconLoaded is set even off
				// Windows or when GetSolidIcon returns null, so a null result is cached as well.
				if( !Color.HasValue )
					return null;

				if( !iconLoaded )
				{
					if( RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					{
						System.Drawing.Icon solidIcon = ImageOperations.GetSolidIcon( IconImage.SmallIconSize, Color.Value, 2, 1, 50 );
						if( solidIcon != null )
							icon = (IconImage)solidIcon;
					}
					iconLoaded = true;
				}
				return icon;
			}
		}

		public override int Id
		{
			get { return id; }
		}

		public override Guid Guid
		{
			get { return guid; }
		}

		public bool IsPublic
		{
			get { return isPublic; }
			set
			{
				// An unchanged value returns before the administrator check, so a
				// non-administrator can assign the current value without an exception.
				if( isPublic == value )
					return;

				if( !Connection.IsAdministrator )
					throw new InvalidOperationException( Strings.Messages.AdministratorsOnlyMailCategoryTypeChange );

				isPublic = value;
				SetModified();
			}
		}

		public int? Color
		{
			get { return color; }
			set
			{
				if( color == value )
					return;

				color = value;
				SetModified();
			}
		}

		public string Name
		{
			get { return name; }
			set
			{
				if( name == value )
					return;

				name = value;
				SetModified();
			}
		}

		public bool IsModified
		{
			get { return isModified; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override string ToString()
		{
			return Name;
		}

		protected void SetModified()
		{
			isModified = true;
		}

		public SelroLia.DOCs.Data.Mail.MailCategory ToServer()
		{
			return new SelroLia.DOCs.Data.Mail.MailCategory
			{
				Key = new GuidKey { Id = Id, Guid = Guid },
				Color = Color,
				UserId = IsPublic ? 0 : Connection.ClientView.UserId,
				Name = Name
			};
		}

		/// <summary>
		/// Name and Color go through their setters, which set isModified, so clearing isModified
		/// must stay last. Only name, color and id are copied; the Guid and the public flag are
		/// kept.
		/// </summary>
		internal void Update( MailCategory source )
		{
			Name = source.Name;
			Color = source.Color;
			id = source.Id;
			isModified = false;
		}

		#endregion
	}
}
