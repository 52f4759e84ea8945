/*
 * Defines a process event, identified by Guid and name and bound to one or more class GUIDs, and
 * decides through IsAllow whether a reference object may raise it. Ignored and owner class lists
 * are optional filters that read as empty arrays until set. Equality and hashing use only Guid, so
 * two events with the same Guid but different names compare equal.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public class ProcessEvent
	{

		private Guid[] _ignoredClassObjects;
		private Guid[] _ownerClassObjects;

		internal ProcessEvent( string name, Guid guid, Guid classObjectGuid ) : this( name, guid, new Guid[] { classObjectGuid } )
		{
		}
		/// <summary>
		/// Checks run in order: an empty guid throws ArgumentOutOfRangeException, a null or
		/// whitespace name throws ArgumentNullException, a null array throws ArgumentNullException,
		/// an empty array throws ArgumentOutOfRangeException, and any empty element throws
		/// InvalidOperationException.
		/// </summary>
		internal ProcessEvent( string name, Guid guid, Guid[] classObjectGuids )
		{
			if( guid == default( Guid ) )
			{
				throw new ArgumentOutOfRangeException( nameof( guid ) );
			}
			if( string.IsNullOrWhiteSpace( name ) )
			{
				throw new ArgumentNullException( nameof( name ) );
			}
			if( classObjectGuids == null )
			{
				throw new ArgumentNullException( nameof( classObjectGuids ) );
			}
			if( classObjectGuids.Length == 0 )
			{
				throw new ArgumentOutOfRangeException( nameof( classObjectGuids ) );
			}
			if( classObjectGuids.Any( g => g == default( Guid ) ) )
			{
				throw new InvalidOperationException( nameof( classObjectGuids ) );
			}

			Name = name;
			Guid = guid;
			ClassObjects = classObjectGuids;
		}

		public string Name { get; }
		public Guid Guid { get; }
		public virtual bool SupportUI { get { return false; } }
		internal Guid[] ClassObjects { get; }
		internal Guid[] IgnoredClassObjects
		{
			get
			{
				// Never returns null; assigning null falls back to an empty array on the next
				// read.
				return _ignoredClassObjects ?? ( _ignoredClassObjects = Array.Empty<Guid>() );
			}
			set
			{
				_ignoredClassObjects = value;
			}
		}
		internal Guid[] OwnerClassObjects
		{
			get
			{
				return _ownerClassObjects ?? ( _ownerClassObjects = Array.Empty<Guid>() );
			}
			set
			{
				_ownerClassObjects = value;
			}
		}

		internal ProcessEvent BaseEvent { get; set; }

		public virtual IconImage GetIcon()
		{
			return IconImage.Get( "Event_small" );
		}

		/// <summary>
		/// The object's class must inherit at least one entry of ClassObjects. An exact class Guid
		/// in IgnoredClassObjects rejects it, but a base class listed there does not. A non-empty
		/// owner list needs a master object whose class inherits one of its entries.
		/// </summary>
		public bool IsAllow( ReferenceObject referenceObject )
		{
			if( referenceObject == null )
			{
				return false;
			}

			var referenceClassObject = referenceObject.Class;
			var referenceClassObjectGuid = referenceClassObject.Guid;

			if( !ClassObjects.Any( referenceClassObject.IsInherit ) )
			{
				return false;
			}
			if( IgnoredClassObjects.Length != 0 && IgnoredClassObjects.Contains( referenceClassObjectGuid ) )
			{
				return false;
			}
			if( OwnerClassObjects.Length != 0 )
			{
				var referenceMasterObject = referenceObject.MasterObject;
				if( referenceMasterObject == null || !OwnerClassObjects.Any( referenceMasterObject.Class.IsInherit ) )
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			return Guid.GetHashCode();
		}
		/// <summary>
		/// Compares only Guid, matching GetHashCode.
		/// </summary>
		public override bool Equals( object obj )
		{
			var processEvent = obj as ProcessEvent;
			return processEvent != null && Guid == processEvent.Guid;
		}
		public override string ToString()
		{
			return Name;
		}
	}
}
