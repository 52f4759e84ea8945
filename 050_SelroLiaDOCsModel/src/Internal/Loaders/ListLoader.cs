/*
 * Keeps the reference objects a loader has produced in a list that is created on first use and
 * filled batch by batch. Process makes room for each incoming batch, converts each data object and
 * keeps only the non-null results. Most collection members treat a missing list as empty.
 * RecursiveLoad clears, calls LoadNext and returns a copy, while SetObjects swaps in a list and
 * sets the load state to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
  internal abstract class ListLoader : ReferenceObjectCollectionLoader<List<ReferenceDataObject>>
  {
    //
    //  Fields
    //

    protected List<ReferenceObject> _objects;

    //
    //  Constructors
    //

    public ListLoader( DesktopObject @object, TermGroup searchTerms )
      :
      base( @object, searchTerms )
    {}

    //
    //  ReferenceObjectCollectionLoader
    //

    public override int CountLoaded
    {
      get { return _objects != null ? _objects.Count : 0; }
    }

    public override ReferenceObject GetObject( int index )
    {
      // An index at or past the end yields null rather than throwing.
      return _objects == null || index >= _objects.Count ? null : _objects[ index ];
    }

    //
    //  ReferenceObjectLoader
    //

    public override void Process( List<ReferenceDataObject> data, LoadSettings loadSettings )
    {
      if ( data == null )
      {
        return;
      }

      EnlargeObjectCollection( data );

      foreach ( ReferenceDataObject dataObject in data )
      {
        ReferenceObject referenceObject = Convert( dataObject, Object.Reference, ReferenceObject, loadSettings );

        // Casting to object makes this a plain reference check, bypassing any == overload on
        // ReferenceObject.
        if ( (object) referenceObject != null )
        {
          _objects.Add( referenceObject );
        }
      }
    }

    public override int GetCount( List<ReferenceDataObject> data )
    {
      return data.Count;
    }

    //
    //  Internal
    //

    protected void EnlargeObjectCollection( List<ReferenceDataObject> data )
    {
      if ( _objects == null )
      {
        // The first batch sizes the new list to exactly the batch count.
        _objects = new List<ReferenceObject>( data.Count );
        return;
      }

      // For example, with Count 10, Capacity 16 and a batch of 8, only 6 slots are free, so
      // Capacity becomes 18 in one reallocation.
      if ( _objects.Capacity - _objects.Count < data.Count )
      {
        _objects.Capacity = _objects.Count + data.Count;
      }
    }

    public override void Clear()
    {
      base.Clear();

      if ( _objects != null )
      {
        foreach ( ReferenceObject item in _objects )
        {
          // Each item goes through Clear(item) before the list is dropped.
          Clear( item );
        }

        _objects = null;
      }
    }

    public virtual bool CheckLoadedOnAdd
    {
      get { return true; }
    }

    public override void AddObject( ReferenceObject ro )
    {
      // Adds are ignored while not loaded, unless the object is partial; derived loaders can
      // return false from CheckLoadedOnAdd to always add.
      if ( CheckLoadedOnAdd && State != LoadState.Loaded && !ro._baseObject.ObjectInfo.Partial )
      {
        return;
      }

      if ( _objects == null )
      {
        _objects = new List<ReferenceObject>();
      }

      _objects.Add( ro );
    }

    public override bool RemoveObject( ReferenceObject ro )
    {
      return _objects != null && _objects.Remove( ro );
    }

    public override void Replace( ReferenceObject oldObject, ReferenceObject newObject )
    {
      int index = IndexOf( oldObject );

      if ( index >= 0 )
      {
        _objects[ index ] = newObject;
      }
    }

    public override bool Contains( ReferenceObject item )
    {
      return _objects != null && _objects.Contains( item );
    }

    public override void CopyTo( Array array, int arrayIndex )
    {
      if ( _objects != null )
      {
        ( (ICollection) _objects ).CopyTo( array, arrayIndex );
      }
    }

    public override int IndexOf( ReferenceObject item )
    {
      return _objects != null ? _objects.IndexOf( item ) : -1;
    }

    public override List<ReferenceObject> RecursiveLoad( int maxCount, LoadSettings loadSettings )
    {
      Clear();
      LoadNext( loadSettings, maxCount, 0 );

      // A copy is returned, so callers cannot change the internal list.
      return _objects != null ? new List<ReferenceObject>( _objects ) : new List<ReferenceObject>();
    }

    public override List<ReferenceObject> GetObjects( bool notNull = false )
    {
      // Unlike RecursiveLoad, this hands out the internal list itself.
      return _objects ?? ( notNull ? new List<ReferenceObject>() : null );
    }

    public override void SetObjects( List<ReferenceObject> objects )
    {
      // The caller's list becomes the internal list, without copying.
      _objects = objects;

      if ( _objects != null )
      {
        State = LoadState.Loaded;
        return;
      }

      State = LoadState.NotLoaded;
      // A null list also resets _offset to zero.
      _offset = 0;
    }
  }
}
