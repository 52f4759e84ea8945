/*
 * The working-area reference builds the right object type for each class and gives access to two
 * special folders. The private folder and the common folder are looked up once and then cached.
 * Its nested Factory creates the reference together with its WorkingAreaTypes class tree.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	using Resources = SelroLia.DOCs.Resources;
	public class WorkingAreaReference : SpecialReference<WorkingAreaReferenceObject>
	{
		private static WorkingAreaReference _instance;

		private WorkingAreaReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		[Obsolete( "Use ServerConnection.References.WorkingAreas" )]
		public static WorkingAreaReference Instance
		{
			// Returns null whenever the catalog entry is missing or its activity status is not
			// Normal, even if an instance was cached earlier. Otherwise it creates the reference
			// once and reuses it for later calls.
			get
			{
				var reference = ServerGateway.Connection.ReferenceCatalog.Find( SpecialReference.WorkingAreas );

				if (reference == null || reference.ActivityStatus != GroupActivityStatus.Normal)
					return null;

				if( _instance == null )
					_instance = (WorkingAreaReference)reference.CreateReference();

				return _instance;
			}
		}

		private WorkingAreaFolder _privateFolder;

		public WorkingAreaFolder PrivateFolder
		{
			get
			{
				if( _privateFolder == null )
					_privateFolder = (WorkingAreaFolder) GetPrivateFolder();

				return _privateFolder;
			}
		}

		/// <summary>
		/// The Guid is static, so one failed lookup sets it to Guid.Empty for every instance, and
		/// later CommonFolder calls skip the search and return null.
		/// </summary>
		private static Guid _commonFolderGuid = new Guid( "b4d1667d-b784-4d3b-8980-655c7b54f4ca" );
		private WorkingAreaFolder _commonFolder;

		public WorkingAreaFolder CommonFolder
		{
			get
			{
				if( _commonFolder == null && _commonFolderGuid != Guid.Empty )
				{
					_commonFolder = Find( _commonFolderGuid ) as WorkingAreaFolder; 

					if ( _commonFolder == null )
						_commonFolderGuid = Guid.Empty;
				}

				return _commonFolder;
			}
		}

		public WorkingAreaTypes Classes
		{
			get { return base.Classes as WorkingAreaTypes; }
		}

		/// <summary>
		/// A class that is not a WorkingAreaType gives null, and an unrecognised WorkingAreaType
		/// throws ArgumentException. Desktop is tested before Folder, so a class that passes both
		/// tests produces the more specific WorkingAreaDesktopObject.
		/// </summary>
		protected override WorkingAreaReferenceObject CreateReferenceObjectForClass( Classes.ClassObject classObject )
		{
			var type = classObject as WorkingAreaType;

			if (type == null)
				return null;
				
			if (type.IsWorkingAreaShortcut)
				return new WorkingAreaShortcut(this);

			if(type.IsWorkingAreaDesktop)
				return new WorkingAreaDesktopObject( this );

			if(type.IsWorkingAreaFolder)
				return new WorkingAreaFolder( this );

			throw new ArgumentException( String.Format( Resources.Strings.Messages.ClassNotSupportedError, GetType().Name, classObject ), nameof( classObject ) );
		}

		internal class Factory : SpecialReferenceFactory<WorkingAreaReference, WorkingAreaTypes>
		{
			public override WorkingAreaReference CreateReference( ParameterGroup masterGroup )
			{
				return new WorkingAreaReference( masterGroup );
			}

			public override WorkingAreaTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new WorkingAreaTypes( masterGroup );
			}

			public override bool IsStatic => true;
		}
	}
}
