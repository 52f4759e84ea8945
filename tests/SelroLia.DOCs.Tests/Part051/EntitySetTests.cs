using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part051
{
    // 051's entities in the system session on the setup's database.
    public class EntitySetTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        static readonly Guid Group = new Guid("8c34b00d-d26b-4f7d-88ab-4e4a07595669"), User = new Guid("e280763e-ce5a-4754-9a18-dd17554b0ffd");

        readonly ServerConnection _connection;

        public EntitySetTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        // EntitySet.Find on the setup's Users reference builds an entity for each of its objects,
        // with its id and class: the administrators group (class Group) and the administrator and
        // the system user in it (class User), each user shown by its name (the group's default
        // visible parameter, FullName).
        [Fact]
        public void FindOnTheUsersReferenceReturnsItsObjects()
        {
            var users = _connection.ReferenceCatalog.Find(SpecialReference.Users);

            var entities = EntitySet.Find(users).GetEntities().OrderBy(e => e.Id).ToList();

            Assert.Contains(entities, e => e.Id == _connection.ClientView.UserId);
            Assert.Equal(new[] { Group, User, User }, entities.Select(e => e.Class.Guid));
            Assert.Equal(new[] { "System", "Administrator" }, entities.Skip(1).Select(e => e.ToString()));
        }
    }
}
