/*
 * Describes a mail control in a dialog layout by an account Guid, a folder Guid and an integer
 * folder type, and carries them through XML and CopyFrom. The control element is tagged with the
 * Mail type. FillXmlElement adds children after the base content, and ReadXmlElement picks them
 * out by local name, ignoring all others.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class MailLayoutDescription : ItemDescription
	{
		#region Константы

		/// <summary>
		/// XML-элемент Mail.
		/// </summary>
		public const string MailString = "Mail";

		/// <summary>
		/// XML-элемент AccountGuid.
		/// </summary>
		public const string AccountGuidString = "AccountGuid";

		/// <summary>
		/// XML-элемент FolderGuid.
		/// </summary>
		public const string FolderGuidString = "FolderGuid";

		/// <summary>
		/// XML-элемент FolderTypeInt.
		/// </summary>
		public const string FolderTypeIntString = "FolderTypeInt";

		#endregion

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, MailString ) );
		}

		public Guid AccountGuid { get; set; }

		public Guid FolderGuid { get; set; }

		public int FolderTypeInt { get; set; }

		protected override void FillXmlElement( XElement element )
		{
			// Base content is added first, so these elements follow it. Empty Guids are left out,
			// while FolderTypeInt is always written, so 0 still appears as an element.
			base.FillXmlElement( element );

			// AccountGuid
			if ( AccountGuid != Guid.Empty )
				element.Add( new XElement( AccountGuidString, AccountGuid ) );

			// FolderGuid
			if ( FolderGuid != Guid.Empty )
				element.Add( new XElement( FolderGuidString, FolderGuid ) );

			// FolderTypeInt
			element.Add( new XElement( FolderTypeIntString, FolderTypeInt ) );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement i in element.Elements() )
			{
				switch ( i.Name.LocalName )
				{
					case AccountGuidString:
						Guid accountGuid;
						// A missing or unparseable element leaves the property unchanged, so an
						// omitted empty Guid reads back as whatever the instance already held.
						if ( !Guid.TryParse( i.Value, out accountGuid ) )
							break;

						this.AccountGuid = accountGuid;
						break;

					case FolderGuidString:
						Guid folderGuid;
						if ( !Guid.TryParse( i.Value, out folderGuid ) )
							break;

						this.FolderGuid = folderGuid;
						break;

					case FolderTypeIntString:
						int folderTypeInt;
						if ( int.TryParse( i.Value, out folderTypeInt ) )
							this.FolderTypeInt = folderTypeInt;
						break;
				}
			}
		}

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			MailLayoutDescription mailLayoutDescription = description as MailLayoutDescription;

			// Sources that are not mail descriptions receive only the base copy.
			if ( mailLayoutDescription == null )
				return;

			this.AccountGuid = mailLayoutDescription.AccountGuid;
			this.FolderGuid = mailLayoutDescription.FolderGuid;
			this.FolderTypeInt = mailLayoutDescription.FolderTypeInt;
		}
	}
}
