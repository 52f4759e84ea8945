/*
 * Base type for every object in the working-area tree, plus the shortcut object kind. Typed
 * properties read parameter values by fixed field Guids. A shortcut's ObjectType decides which
 * kind of target it has and which of its properties are usable. When a shortcut to a reference or
 * to a container object is saved or deleted, it adjusts the parent folder's type.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	public abstract class WorkingAreaReferenceObject : SpecialReferenceObject<WorkingAreaReference>
	{
		internal WorkingAreaReferenceObject( WorkingAreaReference reference ) : base( reference )
		{}

		public new WorkingAreaType Class
		{
			get 
			{
				// Throws InvalidOperationException rather than returning null when the class is
				// missing or of another type.
				if( base.Class == null || !( base.Class is WorkingAreaType ) )
					throw new InvalidOperationException( "base.Class is not WorkingAreaType" );

				return base.Class as WorkingAreaType;
			}
		}
		
		public StringParameter Name
		{
			get { return (StringParameter) ParameterValues[ Fields.Name ]; }
		}

		public Int32Parameter ObjectType
		{
			get { return (Int32Parameter) ParameterValues[ Fields.ObjectType ]; }
		}

		public IconParameter Icon
		{
			get { return (IconParameter) ParameterValues[ Fields.Icon ]; }
		}

		/// <summary>
		/// Virtual so that WorkingAreaShortcut can fall back to the linked object's class icon when
		/// no icon of its own is set.
		/// </summary>
		public virtual IconImage WorkingAreaIcon
		{
			get { return Icon.Value; }

			set { Icon.Value = value; }
		}

		private static class Fields
		{
			public static readonly Guid Name = new Guid( "e7cff1a0-d306-4184-8a4f-62391723bf47" );
			public static readonly Guid Icon = new Guid( "8d2d3dee-7e66-4ed4-8b0f-3cc6754d8c15" );
			public static readonly Guid ObjectType = new Guid( "196d8ad6-835d-4bdc-b50a-bbaadad98cb6" );
		}
	}

	public class WorkingAreaShortcut : WorkingAreaReferenceObject
	{
		internal WorkingAreaShortcut( WorkingAreaReference reference )
			: base( reference )
		{
			_referenceObjectLink = null;
			_findReference = null;
		}
		/// <summary>
		/// Shortcut kinds use zero or negative values apart from the reference kind (1).
		/// CreateShortcutToWindow stores any positive window type in the same ObjectType field.
		/// </summary>
		internal const int ObjectTypeToSearchQuery = -5;
		internal const int ObjectTypeToWorkPage = -4;
		internal const int ObjectTypeToMacros = -3;
		internal const int ObjectTypeToReferenceObject = -2;
		internal const int ObjectTypeToReference = 1;

		public static class ShortcutLinks
		{
			public static readonly Guid LinkedReferenceObject = new Guid( "9656573A-C63C-40D2-9996-619D69248D98" );
		}

		private static class ShortcutFields
		{
			public static readonly Guid ReferenceGuid = new Guid( "B43E1B6D-41F9-4732-82D3-011960D37C80" );
			public static readonly Guid Filter = new Guid("32c2ffb4-c79b-4141-a606-d21b97f7bd51");
			public static readonly Guid MacrosGuid = new Guid( "183a548d-76e5-4cd3-83da-c880701002d8" );
			public static readonly Guid MacrosName = new Guid( "3cf06535-679b-4343-b68f-82d5e4b25923" );
		}

		private References.Links.AnyReferenceLink _referenceObjectLink;
		/// <summary>
		/// Only reference-object and search-query shortcuts have a link; for every other type this
		/// returns null. The first successful lookup is cached in _referenceObjectLink.
		/// </summary>
		internal References.Links.AnyReferenceLink ReferenceObjectLink
		{
			get
			{
				if ( ObjectType.Value != ObjectTypeToReferenceObject && ObjectType.Value != ObjectTypeToSearchQuery )
					return null;

				return _referenceObjectLink ?? (_referenceObjectLink = Links.AnyReference[ ShortcutLinks.LinkedReferenceObject ]);
			}
		}

		public GuidParameter ReferenceGuid
		{
			get { return (GuidParameter) ParameterValues[ ShortcutFields.ReferenceGuid ]; }
		}

		/// <summary>
		/// Throws unless ObjectType already marks a macros shortcut, so ObjectType must be set
		/// first.
		/// </summary>
		public GuidParameter MacrosGuid
		{
			get
			{
				if( !ToMacros )
					throw new Exception( "Set ToMacros shortcut type" );

				return (GuidParameter) ParameterValues[ ShortcutFields.MacrosGuid ];
			}
		}
		
		/// <summary>
		/// Throws unless ObjectType already marks a work-page shortcut.
		/// </summary>
		public GuidParameter WorkPageGuid
		{
			get
			{
				if ( !ToWorkPage )
					throw new Exception( "Set ToWorkPage shortcut type" );

				return (GuidParameter) ParameterValues[ ShortcutFields.MacrosGuid ];
			}
		}
		
		public StringParameter MacrosName
		{
			get { return (StringParameter) ParameterValues[ ShortcutFields.MacrosName ]; }
		}

		public StringParameter FilterParameter
		{
			get { return (StringParameter) ParameterValues[ ShortcutFields.Filter ]; }
		}

		private ReferenceInfo _findReference;
		/// <summary>
		/// Returns null while no reference Guid is stored; otherwise it resolves the Guid through
		/// the reference catalog on first use and keeps the result in _findReference.
		/// </summary>
		public ReferenceInfo LinkedReference
		{
			get
			{
				if( ReferenceGuid == Guid.Empty )
					return null;

				if( _findReference == null )
					_findReference = ServerGateway.Connection.ReferenceCatalog.Find( ReferenceGuid );

				return _findReference;
			}
		}

		/// <summary>
		/// Returns the first object in the link, or null when the shortcut type has no link or the
		/// link is empty.
		/// </summary>
		public ReferenceObject LinkedObject
		{
			get
			{
				var referenceObjectLink = ReferenceObjectLink;
				return referenceObjectLink == null ? null : referenceObjectLink.FirstOrDefault();
			}
		}

		/// <summary>
		/// An icon stored on the shortcut wins. Without one, the class icon of the linked object is
		/// used, when there is a linked object with a class.
		/// </summary>
		public override IconImage WorkingAreaIcon
		{
			get
			{
				ReferenceObject linkedObject = LinkedObject;
				return linkedObject == null || linkedObject.Class == null || base.WorkingAreaIcon != null ? base.WorkingAreaIcon : linkedObject.Class.Icon;
			}
			set { base.WorkingAreaIcon = value; }
		}
		
		private SelroLia.DOCs.Model.Search.Filter _filter;
		/// <summary>
		/// The filter is deserialized from FilterParameter once, using the reference's connection,
		/// and cached. An empty parameter yields null each time.
		/// </summary>
		public SelroLia.DOCs.Model.Search.Filter Filter
		{
			get
			{
				if( _filter == null && !String.IsNullOrEmpty( FilterParameter.Value ) )
					_filter = SelroLia.DOCs.Model.Search.Filter.Deserialize( FilterParameter.Value, Reference.Connection );

				return _filter;
			}
			// A null filter is stored as an empty string. The cache is cleared, so the next get
			// deserializes the stored text again.
			set
			{
				FilterParameter.Value = value == null ? string.Empty : value.Serialize();
				_filter = null;
			}
		}

		/// <summary>
		/// By C# precedence, &amp;&amp; binds tighter than ||. The parent becomes a tree-children
		/// folder whenever a reference shortcut is saved, and also when a new shortcut to an object
		/// whose class can contain children is saved. The folder is changed only if it is not
		/// already of that type.
		/// </summary>
		protected override void OnSave( bool isAdded )
		{
			base.OnSave( isAdded );

			if( isAdded &&
				( ObjectType == ObjectTypeToReferenceObject && LinkedObject != null && LinkedObject.Class.CanContainChildren ) ||
				( ObjectType == ObjectTypeToReference ) )
			{
				var parent = Parent as WorkingAreaFolder;

				if( parent != null && parent.ObjectType.Value != WorkingAreaFolder.FolderTypeTreeChildren )
				{
					parent.BeginChanges( true );

					parent.ObjectType.Value = WorkingAreaFolder.FolderTypeTreeChildren;

					parent.EndChanges();
				}
			}
		}

		/// <summary>
		/// After deleting, if this shortcut needed a tree-children parent, the parent's other
		/// children are checked. The parent goes back to the standard type only when no remaining
		/// shortcut points to a reference or to a container object.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			if( ( ObjectType == ObjectTypeToReferenceObject && LinkedObject != null && LinkedObject.Class.CanContainChildren ) ||
				( ObjectType == ObjectTypeToReference ) )
			{
				var parent = Parent as WorkingAreaFolder;

				if( parent != null && parent.ObjectType == WorkingAreaFolder.FolderTypeTreeChildren )
				{
					bool forInitilize = true;

					foreach( WorkingAreaReferenceObject workingAreaReferenceObject in parent.Children )
					{
						if (workingAreaReferenceObject == this)
							continue;

						if( workingAreaReferenceObject is WorkingAreaShortcut sh )
						{
							if( ( sh.ObjectType == ObjectTypeToReferenceObject && sh.LinkedObject != null && sh.LinkedObject.Class.CanContainChildren ) ||
								( sh.ObjectType == ObjectTypeToReference ) )
							{
								forInitilize = false;
								break;
							}
						}
					}

					if( forInitilize )
					{
						parent.BeginChanges( true );

						parent.ObjectType.Value = WorkingAreaFolder.FolderTypeStandart;

						parent.EndChanges();
					}
				}
			}
		}

		public bool ToReference => ObjectType.Value == ObjectTypeToReference;

		public bool ToReferenceObject => ObjectType.Value == ObjectTypeToReferenceObject;

		public bool ToMacros => ObjectType.Value == ObjectTypeToMacros;

		public bool ToWorkPage => ObjectType.Value == ObjectTypeToWorkPage;

		public bool ToSearchQuery => ObjectType.Value == ObjectTypeToSearchQuery;
	}
}
