using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Equality and hashing of the client model's Guid-keyed domain objects, built directly.
    public class GuidDomainObjectTests
    {
        sealed class Item : GuidDomainObject
        {
            readonly int _id;
            readonly Guid _guid;

            public Item(int id, Guid guid)
            {
                _id = id;
                _guid = guid;
            }

            public override int Id => _id;
            public override Guid Guid => _guid;
        }

        // The comparer calls two objects with one Guid equal whatever their Ids (a new object
        // and its saved copy), so a hash set built with it keeps only one of them and finds
        // either.
        [Fact]
        public void ComparerDeduplicatesObjectsThatShareAGuid()
        {
            var guid = Guid.NewGuid();
            var set = new HashSet<GuidDomainObject>(GuidDomainObjectComparer.Instance) { new Item(0, guid), new Item(42, guid) };

            Assert.Single(set);
            Assert.Contains(new Item(7, guid), set);
        }
    }
}
