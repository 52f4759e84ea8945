/*
 * Lets a complex-hierarchy loader work from a whole set of root reference objects instead of one.
 * The constructor passes the first object to the base loader, keeps the full set and exposes it
 * through the RootObjects override. Every other member overridden here throws
 * NotSupportedException, so copying, OnLoad and all list-style access fail when called on this
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Children;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class MultipleObjectComplexHierarchyLoader : ObjectComplexHierarchyLoaderBase
    {
        private readonly ReferenceObject[] _rootObjects;

        /// <summary>
        /// An empty sequence makes First throw InvalidOperationException before anything is stored.
        /// The sequence is enumerated twice, once by First and once by TakeArray, so a lazily
        /// produced sequence must yield the same items both times for the base object to match the
        /// first root.
        /// </summary>
        public MultipleObjectComplexHierarchyLoader(
            IEnumerable<ReferenceObject> objects
            )
            : base(objects.First(), default)
        {
            _rootObjects = objects.TakeArray();
        }

        /// <summary>
        /// Returns the stored array, whose first element is the object given to the base
        /// constructor.
        /// </summary>
        protected override IEnumerable<ReferenceObject> RootObjects => _rootObjects;

        public override void CopyTo(ObjectLoaderBase target)
            => throw new NotSupportedException();

        protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
            => throw new NotSupportedException();

        /// <summary>
        /// This method is not async, so it throws at the call itself rather than returning a
        /// faulted ValueTask.
        /// </summary>
        protected override ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token)
            => throw new NotSupportedException();

        public override int CountLoaded
            => throw new NotSupportedException();

        public override bool Contains(ReferenceObject item)
            => throw new NotSupportedException();

        public override void CopyTo(System.Array array, int arrayIndex)
            => throw new NotSupportedException();

        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
            => throw new NotSupportedException();

        public override ReferenceObject GetObject(int index)
            => throw new NotSupportedException();

        public override int IndexOf(ReferenceObject item)
            => throw new NotSupportedException();

        public override void AddObject(ReferenceObject @object)
            => throw new NotSupportedException();

        public override bool RemoveObject(ReferenceObject @object)
            => throw new NotSupportedException();

        public override List<ReferenceObject> GetObjects(bool notNull = false)
            => throw new NotSupportedException();

        public override void SetObjects(List<ReferenceObject> objects)
            => throw new NotSupportedException();
    }
}
