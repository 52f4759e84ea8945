// Stand-in for the Active Directory object picker (Windows only: it shows the system's object
// picker dialog). There is no directory and no such dialog here: ShowDialog picks nothing and
// answers Cancel.
using System;
using System.Windows.Forms;

namespace ActiveDirectory
{
	[Flags]
	public enum ObjectTypes
	{
		None = 0,
		Users = 1,
		Groups = 2,
		Computers = 4,
		Contacts = 8,
		BuiltInGroups = 16,
		WellKnownPrincipals = 32,
		All = Users | Groups | Computers | Contacts | BuiltInGroups | WellKnownPrincipals,
	}

	[Flags]
	public enum Locations
	{
		None = 0,
		LocalComputer = 1,
		JoinedDomain = 2,
		EntrepriseDomain = 4,
		GlobalCatalog = 8,
		ExternalDownLevelDomain = 16,
		ExternalUpLevelDomain = 32,
		Workgroup = 64,
		UserEntered = 128,
		All = LocalComputer | JoinedDomain | EntrepriseDomain | GlobalCatalog | ExternalDownLevelDomain | ExternalUpLevelDomain | Workgroup | UserEntered,
	}

	/// <summary>
	/// A directory object the user picked.
	/// </summary>
	public class DirectoryObject
	{
		public string Name { get; set; }

		public string Path { get; set; }

		public string SchemaClassName { get; set; }

		public string Upn { get; set; }

		/// <summary>
		/// The object's security identifier in its text form (S-1-...).
		/// </summary>
		public string Sid { get; set; }
	}

	public class DirectoryObjectPickerDialog : CommonDialog
	{
		public ObjectTypes AllowedObjectTypes { get; set; }

		public ObjectTypes DefaultObjectTypes { get; set; }

		public Locations AllowedLocations { get; set; }

		public Locations DefaultLocations { get; set; }

		public bool MultiSelect { get; set; }

		public DirectoryObject[] SelectedObjects { get; private set; } = new DirectoryObject[0];

		public override void Reset()
		{
			SelectedObjects = new DirectoryObject[0];
		}

		/// <summary>
		/// The system's object picker is not here: no object is picked.
		/// </summary>
		protected override bool RunDialog(IntPtr hwndOwner)
		{
			SelectedObjects = new DirectoryObject[0];
			return false;
		}
	}
}
