/*
 * Loads and holds the hierarchy links of one reference object, either towards its children or,
 * when LoadParents is set, towards its parents. OnLoad and OnLoadAsync decide whether excluded
 * links must be fetched from the server, then pass the converted link data to OnLoadCore, which
 * sizes the list and sends each entry through TryReadLinkData. Accepted links go into _links, and
 * the object API exposes the link end facing away from Object. AddLink, RemoveLink and
 * RemoveObject change the list under _lock and keep the object's HasChildren and HasSubfolders
 * flags in step through RefreshHasChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
  internal class ObjectComplexHierarchyLoader : ObjectComplexHierarchyLoaderBase
  {
    /// <summary>
    /// Taken by Clear, RemoveObject, GetLinks, AddLink and RemoveLink when they touch _links; the
    /// other readers use the list without it.
    /// </summary>
    private readonly object _lock = new object();
    
    private List<ComplexHierarchyLink> _links;
    protected List<ComplexHierarchyLink> Links { get; set; }

    /// <summary>
    /// Set while Clear runs, so a nested call to Clear during that time returns at once instead of
    /// clearing again.
    /// </summary>
    private bool _clearing;
    
    public ObjectComplexHierarchyLoader(ReferenceObject @object, LoadSettingsFilter filter) : base(@object, filter)
    {
    }
    
    public bool LoadParents { get; set; }

    protected internal override int InheritanceLevel => LoadParents ? -1 : 1;
    
    protected virtual void OnLoadCore(List<ConvertedLinkDataObject> links, int masterId, List<Guid> excludedLinks, bool linkedToProductStructure)
    {
      // A new object has nothing stored to read, so it is marked Loaded and the next check returns
      // before any link is processed.
      if( Object.IsNew )
        State = LoadState.Loaded;

      if( State == LoadState.Loaded )
        return;

      InitializeHierarchyLinks(links.Count);

      var hashExcludedLinks = excludedLinks?.ToHashSet();

      // Filled only for references in the nomenclature parameter group: the OriginalId of every
      // nomenclature link in the batch. TryReadLinkData drops an excluded link whose Id is in this
      // set, e.g. excluded link Id 7 is skipped when another link has OriginalId 7.
      var nomenclatureOriginalLinksIds = 
                  Object.Reference.ParameterGroup.Guid == SystemParameterGroups.Nomenclature 
                                                          ? links
                                                            .Select(l => l.Link)
                                                            .OfType<NomenclatureHierarchyLink>()
                                                            .Select(x => x.OriginalId)
                                                            .ToHashSet()
                                                          : null;

      for( var i = 0; i < links.Count; i++ )
        TryReadLinkData(links[i], hashExcludedLinks, masterId, linkedToProductStructure, nomenclatureOriginalLinksIds);
    }

    protected void InitializeHierarchyLinks(int linksCount)
    {
      // A new list is made when none exists or the state is NotLoaded; otherwise the links kept by
      // Clear stay and capacity grows for the incoming ones, e.g. 3 kept plus 5 incoming gives
      // capacity 8.
      if( _links == null || State == LoadState.NotLoaded )
        _links = new List<ComplexHierarchyLink>(linksCount);
      else
        _links.Capacity = _links.Count + linksCount;
    }

    /// <summary>
    /// Returns false, adding nothing, when the link or its object is missing or when an excluded
    /// link is filtered by the original-id set; otherwise wires the link to Object and appends it.
    /// </summary>
    protected bool TryReadLinkData(ConvertedLinkDataObject linkData, HashSet<Guid> excludedLinks, int masterProductStructureId, bool linkedToProductStructure, HashSet<int> nomenclatureOriginalLinksIds)
    {
      if( linkData.Link == null )
        return false;

      var obj = linkData.Object;
      if( obj == null )
        return false;

      // Object is the child end when parents are loaded and the parent end when children are
      // loaded.
      if( LoadParents )
      {
        linkData.Link.ParentObject = obj;
        linkData.Link.ChildObject = Object;
      }
      else
      {
        linkData.Link.ParentObject = Object;
        linkData.Link.ChildObject = obj;
      }

      // Links listed as excluded are still kept, marked as in the recycle bin and given the master
      // product structure id.
      if( excludedLinks != null && excludedLinks.Contains(linkData.Link.Guid) )
      {
        linkData.Link.IsInRecycleBin = true;

        var id = linkData.Link.Id;

        if (nomenclatureOriginalLinksIds?.Contains(id) ?? false)
          return false;

        ((NomenclatureHierarchyLink)linkData.Link).ProductStructure = masterProductStructureId;
      }

      // When children of a product-structure-linked reference are loaded, the child nomenclature
      // object takes its structure ids from the link, e.g. ProductStructure 0 with master id 42
      // gives ProductStructureId 42.
      if( !LoadParents && linkedToProductStructure )
      {
        if( linkData.Object is NomenclatureReferenceObject nomenclatureObject )
        {
          if( linkData.Link is NomenclatureHierarchyLink linkNom )
          {
            if( linkNom.InsertedProductStructureId != null )
              nomenclatureObject.InsertedProductStructureId = linkNom.InsertedProductStructureId.Value;

            nomenclatureObject.ProductStructureId = linkNom.ProductStructure == 0 ? masterProductStructureId : linkNom.ProductStructure;
          }
        }
      }

      _links.Add(linkData.Link);

      return true;

    }

    /// <summary>
    /// masterId is 0 when the reference has no link info; excluded links are fetched only when
    /// deleted items are requested and the reference is linked to a product structure.
    /// </summary>
    protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
    {
      List<Guid> excludedLinks = null;
      var reference = Object.Reference as NomenclatureReference;
      var linkedToProductStructure = reference != null && reference.LinkedToProductStructure;
      var masterId = reference?.LinkInfo?.Master.Id ?? 0;
      if( loadSettings.LoadDeleted && linkedToProductStructure )
        excludedLinks = Object.Reference.Connection.Server.GetExcludedLinks(masterId);

      OnLoadCore(links, masterId, excludedLinks, linkedToProductStructure);
    }

    /// <summary>
    /// Same steps as OnLoad, with the excluded links fetched asynchronously.
    /// </summary>
    protected override async ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token)
    {
      List<Guid> excludedLinks = null;
      var reference = Object.Reference as NomenclatureReference;
      var linkedToProductStructure = reference != null && reference.LinkedToProductStructure;
      var masterId = reference?.LinkInfo?.Master.Id ?? 0;
      if( loadSettings.LoadDeleted && linkedToProductStructure )
        excludedLinks = await Object.Reference.Connection.Server.GetExcludedLinksAsync(masterId, token).ConfigureAwait(false);

      OnLoadCore(links, masterId, excludedLinks, linkedToProductStructure);
    }

    public override int CountLoaded => _links?.Count ?? 0;

    public override bool Contains(ReferenceObject item)
    {
      if( _links != null )
      {
        if( !LoadParents )
          return _links.Any(link => link.ChildObject == item);

        return _links.Any(link => link.ParentObject == item);
      }

      return false;
    }
    
    /// <summary>
    /// After the base clear, only links flagged IsAdded stay; when none are flagged, _links becomes
    /// null. In child mode every child object is also cleared.
    /// </summary>
    public override void Clear()
    {
      if (_clearing)
        return;
      try
      {
        _clearing = true;
        base.Clear();

        lock (_lock)
        {
          var links = _links;
          List<ComplexHierarchyLink> complexHierarchyLinks = null;
          if (links is not null)
          {
            foreach (var link in links)
            {
              if (!LoadParents)
                ClearObject(link.ChildObject);
              if (link.IsAdded)
              {
                (complexHierarchyLinks ??= new()).Add(link);
              }
            }
          }
          _links = complexHierarchyLinks;
        }
      }
      finally 
      {
        _clearing = false;
      }
    }

    /// <summary>
    /// Does nothing unless this loader is Loaded and the target is the same loader type; each link
    /// is copied into the target's reference, and SetLinks marks the target Loaded.
    /// </summary>
    public override void CopyTo(ObjectLoaderBase target)
    {
      if( State != LoadState.Loaded )
        return;

      if( !(target is ObjectComplexHierarchyLoader targetHierarchyLoader) )
        return;

      targetHierarchyLoader.LoadParents = LoadParents;
      var links = GetLinks().Select(x => x.CopyTo(targetHierarchyLoader.Object.Reference)).ToList();
      targetHierarchyLoader.SetLinks(links);
    }

    /// <summary>
    /// Copies the objects at the far ends of the links; when _links is null, nothing is written to
    /// the array.
    /// </summary>
    public override void CopyTo(Array array, int arrayIndex) =>
      _links?.Select(link => LoadParents ? link.ParentObject : link.ChildObject).ToArray().CopyTo(array, arrayIndex);

    /// <summary>
    /// Only one end of each link is checked per pass: if the parent matches, the child is not
    /// examined.
    /// </summary>
    public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
    {
      if( _links == null )
        return;

      foreach( var link in _links )
      {
        if( link.ParentObject == oldObject )
          link.ParentObject = newObject;
        else if( link.ChildObject == oldObject )
          link.ChildObject = newObject;
      }
    }

    /// <summary>
    /// Returns null when nothing is loaded or the index is past the end.
    /// </summary>
    public override ReferenceObject GetObject(int index)
    {
      if( _links == null || index >= _links.Count )
        return null;

      if( !LoadParents )
        return _links[index].ChildObject;
      else
        return _links[index].ParentObject;
    }

    /// <summary>
    /// Lets the object's reference adjust the settings for the current direction after the base
    /// settings are built.
    /// </summary>
    protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
    {
      var settings = base.CreateLoadSettings(loadSettings, count, offset);

      if( Object != null && Object.Reference != null )
        Object.Reference.OnCreateLoadSettings(settings, Object, LoadParents);

      return settings;
    }

    protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
    {
      var settings = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

      if( Object != null && Object.Reference != null )
        Object.Reference.OnCreateLoadSettings(settings, Object, LoadParents);

      return settings;
    }

    public ComplexHierarchyLink GetLink(int index)
    {
      if( _links == null || index >= _links.Count )
        return null;

      return _links[index];
    }

    public override int IndexOf(ReferenceObject item)
    {
      if( _links == null )
        return -1;

      if( !LoadParents )
        return _links.FindIndex(link => link.ChildObject == item);
      else
        return _links.FindIndex(link => link.ParentObject == item);
    }

    /// <summary>
    /// Objects cannot be added without a link, so links must be added through AddLink.
    /// </summary>
    public override void AddObject(ReferenceObject @object)
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Removes every link whose far end matches the object and then recomputes the children flags.
    /// </summary>
    public override bool RemoveObject(ReferenceObject @object)
    {
      if( _links == null )
        return false;
      
      lock (_lock)
      {
        if (_links.RemoveAll(link => LoadParents ? link.ParentObject == @object : link.ChildObject == @object) > 0) 
        {
          RefreshHasChildren(@object);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns a copy made under the lock, so callers can enumerate it while the loader's list
    /// changes; empty when nothing is loaded.
    /// </summary>
    public override List<ComplexHierarchyLink> GetLinks() 
    {
      if (_links is null)
        return [];
      lock (_lock) 
      {
        return [.. _links];
      }
    }

    /// <summary>
    /// Returns false only when the same list instance is passed again. A null list resets the
    /// loader through base.Clear; any other list marks it Loaded.
    /// </summary>
    public bool SetLinks(List<ComplexHierarchyLink> links)
    {
      if( links != null && _links == links )
        return false;

      _links = links;

      if( _links == null )
        base.Clear();
      else
        State = LoadState.Loaded;

      return true;
    }

    /// <summary>
    /// With nothing loaded, returns null unless notNull asks for an empty list.
    /// </summary>
    public override List<ReferenceObject> GetObjects(bool notNull = false)
    {
      if( _links == null )
      {
        if( !notNull )
          return null;

        return new List<ReferenceObject>();
      }

      if( LoadParents )
        return _links.Select(link => link.ParentObject).ToList();

      return _links.Select(link => link.ChildObject).ToList();
    }

    public override void SetObjects(List<ReferenceObject> objects)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The list is created on first use. A new object becomes Loaded here, and in child mode the
    /// flags are raised: HasChildren always, HasSubfolders when the child's class can contain
    /// children.
    /// </summary>
    public void AddLink(ComplexHierarchyLink link)
    {
      lock(_lock)
        (_links ??= new List<ComplexHierarchyLink>()).Add(link);

      if( Object.IsNew && State != LoadState.Loaded )
        State = LoadState.Loaded;

      if( !LoadParents && State == LoadState.Loaded )
      {
        Object._baseObject.ObjectInfo.HasChildren = true;

        if( link.ChildObject.Class != null && link.ChildObject.Class.CanContainChildren )
          Object._baseObject.ObjectInfo.HasSubfolders = true;
      }
    }

    /// <summary>
    /// The flags are recomputed from the link's child object; RefreshHasChildren acts only in child
    /// mode.
    /// </summary>
    public bool RemoveLink(ComplexHierarchyLink link)
    {
      if( _links == null )
        return false;

      lock( _lock )
      {
        if( _links.Remove(link) )
        {
          RefreshHasChildren(link.ChildObject);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// An empty list clears both flags. Otherwise HasSubfolders is rescanned only when the removed
    /// object's class could contain children, since removing any other object cannot change it.
    /// </summary>
    private void RefreshHasChildren(ReferenceObject removedObject)
    {
      if( !LoadParents && State == LoadState.Loaded )
      {
        if( CountLoaded == 0 )
        {
          Object._baseObject.ObjectInfo.HasChildren = false;
          Object._baseObject.ObjectInfo.HasSubfolders = false;
        }
        else if( removedObject.Class != null && removedObject.Class.CanContainChildren )
        {
          Object._baseObject.ObjectInfo.HasSubfolders = _links.Any(l => l.ChildObject.Class != null && l.ChildObject.Class.CanContainChildren);
        }
      }
    }

  }
}
