/*
 * Tests of the PDM framework rules that need no session. They cover service-set loading from an
 * assembly that exports none, the nomenclature tree's write and read round trip and its parent
 * links, equality and hashing of parameter relations and associations, a path dictionary that
 * ignores letter case, and repository folder deletion when listing fails. CadId and Node build
 * identified tree nodes for the tree tests. UnlistableFolder stands in for a folder whose listing
 * throws. ServiceCollection.Collection is static, so loads can only be checked by comparing counts
 * taken before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.PdmFramework;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Repository;
using Xunit;

namespace SelroLia.DOCs.Tests.Part083
{
    // 083 is the contract CAD integrations reach the PDM through; no source here holds an
    // implementation of IServiceSet, so ServiceCollection.Load is followed up to the point where it
    // would create one. The rest are its rules that run without a session.
    public class PdmFrameworkTests
    {
        [Fact]
        public void LoadingAPathThatHoldsNoServiceSet()
        {
            // An assembly with no exported IServiceSet type: nothing is created or registered.
            string path = typeof(SelroLia.PdmFramework.Resolve.AssemblyResolver).Assembly.Location;
            // The count is taken first because the static collection may already hold entries, so
            // only its change can show that nothing was registered.
            int registered = ServiceCollection.Collection.Count;

            // Both values of the second argument give null for this assembly.
            Assert.Null(ServiceCollection.Load(path, false));
            Assert.Null(ServiceCollection.Load(path, true));
            Assert.Equal(registered, ServiceCollection.Collection.Count);

            // No file there: the loader's error reaches the caller.
            Assert.Throws<FileNotFoundException>(() => ServiceCollection.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll"), false));
        }

        // A CAD object identifier as an integration writes it: compared by value, stored by XmlSerializer.
        public class CadId : ICADObjectIdentifier
        {
            /// <summary>
            /// As an attribute, Id is written by XmlSerializer and comes back on read, which the
            /// identifier assertions after the round trip depend on.
            /// </summary>
            [XmlAttribute]
            public string Id { get; set; }

            /// <summary>
            /// Value equality lets a fresh CadId with the same Id match the one read back, both in
            /// Assert.Equal and in FindChild; with reference equality those checks would fail.
            /// </summary>
            public override bool Equals(object obj) => obj is CadId other && other.Id == Id;

            /// <summary>
            /// A CadId with a null Id would throw here, so Node passes no identifier at all for a
            /// null id instead of a CadId holding null.
            /// </summary>
            public override int GetHashCode() => Id.GetHashCode();
        }

        /// <summary>
        /// Denotation is derived from the name, so "Assembly" gives "Assembly.001", the value
        /// checked after reading back.
        /// </summary>
        private static NomenclatureTreeNode Node(string id, string name, NomenclatureTreeNode parent)
        {
            // A null id gives a node bound to no CAD object, the case that reading drops unless
            // the node is marked Created.
            var node = new NomenclatureTreeNode(id == null ? null : new CadId { Id = id })
            {
                Data = new NomenclatureObjectData { Name = name, Denotation = name + ".001" },
            };
            // Parent is set after construction, and the setter links the node into the parent's
            // Children, which is how the tree gets its children.
            node.Parent = parent;
            return node;
        }

        [Fact]
        public void TheNomenclatureTreeIsWrittenAndReadBack()
        {
            // The tree is A holding B (with the extra identifier C), one unbound child and one
            // unbound child marked as made by the user.
            var root = Node("A", "Assembly", null);
            root.Amount = 2;
            root.Data.PDMType = new DocsTypeBase { TypeGuid = Guid.NewGuid() };
            root.Data.Parameters.Add(new PDMParameterValue { Value = "steel", Relation = new PDMParameterRelation { CADParameter = "material" } });
            var part = Node("B", "Part", root);
            part.AddAdditionalIdentifier(new CadId { Id = "C" });
            Node(null, "Unbound", root);
            Node(null, "Made by the user", root).Marker = NomenclatureTreeNode.NodeMarker.Created;

            // Reading from a new stream over the written bytes starts at position 0, whatever
            // position Write left the first stream at.
            var stream = new MemoryStream();
            root.Write(stream);
            // Read fills a node that already exists, made here with no identifier.
            var read = new NomenclatureTreeNode(null);
            read.Read(new MemoryStream(stream.ToArray()));

            Assert.Equal(new CadId { Id = "A" }, read.Identifier);
            Assert.Equal(2, read.Amount);
            Assert.Equal("Assembly.001", read.Data.Denotation);
            // The cast succeeds only if the PDM type comes back as a DocsTypeBase, so both its
            // type and its TypeGuid survive the round trip.
            Assert.Equal(((DocsTypeBase)root.Data.PDMType).TypeGuid, ((DocsTypeBase)read.Data.PDMType).TypeGuid);
            Assert.Equal("steel", read.Data.Parameters.Single().Value);
            Assert.Equal("material", read.Data.Parameters.Single().Relation.CADParameter);

            // A child bound to no CAD object is dropped, unless the user made it.
            Assert.Equal(new[] { "Part", "Made by the user" }, read.Children.Select(c => c.Data.Name));
            // Children keep their written order, so index 0 is Part.
            var readPart = read.Children[0];
            Assert.Same(read, readPart.Parent);
            // The main identifier comes first, then the additional ones in the order they were
            // added.
            Assert.Equal(new[] { "B", "C" }, readPart.AllLinkedIdentifiers.Cast<CadId>().Select(i => i.Id));
            // FindChild also matches a child by one of its additional identifiers.
            Assert.Same(readPart, read.FindChild(new CadId { Id = "C" }));
            Assert.Null(read.FindChild(new CadId { Id = "D" }));
        }

        [Fact]
        public void ANodeIsNeverItsOwnAncestor()
        {
            var root = Node("A", "Assembly", null);
            var part = Node("B", "Part", root);

            // Making root a child of its own child, or part its own parent, is refused: root stays
            // without a parent and part keeps root.
            root.Parent = part;
            part.Parent = part;

            Assert.Null(root.Parent);
            Assert.Same(root, part.Parent);
            // The refused assignments add no second link, so root still has one child.
            Assert.Single(root.Children);
        }

        [Theory]
        // A type relation matches on the CAD parameter alone.
        [InlineData(PDMParameterRelationType.DocsObjectTypeDescription, "", "p1", "p2", true)]
        // A parameter relation with a path matches on the path, whatever the parameter names.
        [InlineData(PDMParameterRelationType.DocsParameterDescription, "Doc/Mass", "p1", "p2", true)]
        // Without a path the PDM parameter must match.
        [InlineData(PDMParameterRelationType.DocsParameterDescription, "", "p1", "p2", false)]
        public void ParameterRelationsMatch(PDMParameterRelationType type, string path, string pdmParameter, string otherPdmParameter, bool equal)
        {
            // The two relations differ only in PDMParameter, so the third column alone decides
            // equality.
            var relation = new PDMParameterRelation { RelationType = type, CADParameter = "mass", CADParameterType = "real", PDMParameterPath = path, PDMParameter = pdmParameter };
            var other = new PDMParameterRelation { RelationType = type, CADParameter = "mass", CADParameterType = "real", PDMParameterPath = path, PDMParameter = otherPdmParameter };

            Assert.Equal(equal, relation.Equals(other));
            other.CADParameter = "weight";
            // A different CAD parameter breaks equality in every case, path or not.
            Assert.False(relation.Equals(other));
        }

        [Fact]
        public void RelationsThatMatchAreKeptOnceInAHashSet()
        {
            // Same path and CAD parameter, different PDM parameter names: the relations match.
            var relation = new PDMParameterRelation { RelationType = PDMParameterRelationType.DocsParameterDescription, CADParameter = "mass", PDMParameterPath = "Doc/Mass", PDMParameter = "p1" };
            var other = new PDMParameterRelation { RelationType = PDMParameterRelationType.DocsParameterDescription, CADParameter = "mass", PDMParameterPath = "Doc/Mass", PDMParameter = "p2" };

            // The set keeps one entry only if GetHashCode agrees with this looser Equals, giving
            // both relations the same hash.
            Assert.Single(new HashSet<PDMParameterRelation> { relation, other });
        }

        [Fact]
        public void AnAssociationReadWithoutItsCadTypeCanBeAHashKey()
        {
            // A stored association that lacks the CADParameterType attribute.
            var xml = "<PDMParameterAssociation PDMParameter=\"Mass\" PDMParameterType=\"2\" CADParameter=\"mass\" LinkDirection=\"1\" />";
            // The serializer leaves CADParameterType unset; building the set and calling Contains
            // both hash the association, so the test fails if hashing that unset value throws.
            var association = (PDMParameterAssociation)new XmlSerializer(typeof(PDMParameterAssociation)).Deserialize(new StringReader(xml));

            Assert.Contains(association, new HashSet<PDMParameterAssociation> { association });
        }

        [Fact]
        public void APathIsFoundWhateverTheCaseOfItsLetters()
        {
            // The key and the lookup path differ only in letter case.
            var pathMap = new AbsolutePathDictionary { [new AbsolutePath(@"C:\Work\Plate.cad")] = new AbsolutePath(@"C:\Vault\Plate.cad") };

            Assert.Equal(@"C:\Vault\Plate.cad", pathMap[new AbsolutePath(@"c:\work\PLATE.CAD")].Path);
        }

        // A repository folder whose listing fails; it notes whether it was deleted.
        private class UnlistableFolder : IRepositoryFolder
        {
            /// <summary>
            /// Delete only records that it was called, so the test can see whether deletion was
            /// reached.
            /// </summary>
            public bool Deleted;

            /// <summary>
            /// Listing throws RepositoryException, the failure that the deletion test relies on.
            /// </summary>
            public RepositoryItemCollection GetItems() => throw new RepositoryException();
            public void Delete(bool remove, bool check) => Deleted = true;

            public string Name => "Assembly";
            public System.Drawing.Icon Icon => null;
            public string Author => null;
            public string Comment => null;
            public DateTime Date => DateTime.MinValue;
            /// <summary>
            /// The emptiness check throws as well, so asking whether the folder is empty fails in
            /// the same way.
            /// </summary>
            public bool IsEmpty => throw new RepositoryException();
            public IRepositoryFolder GetParentFolder() => null;
            public IFileSystemPath GetLocation() => null;
            public bool Equals(IRepositoryItem other) => ReferenceEquals(this, other);
            /// <summary>
            /// Members the test does not reach throw NotSupportedException, so any unexpected call
            /// fails the test.
            /// </summary>
            public void DeleteAsync(bool remove, bool check, AsyncCallback callback) => throw new NotSupportedException();
            public IRepositoryFolder AddNewFolder(string name) => throw new NotSupportedException();
            public IWorkingCopy Add(AbsolutePath path, bool recursive) => throw new NotSupportedException();
            public void AddAsync(AbsolutePath path, bool recursive, AsyncCallback callback) => throw new NotSupportedException();
            public void Copy(bool recursive, bool update) => throw new NotSupportedException();
            public void CopyAsync(bool recursive, bool update, AsyncCallback callback) => throw new NotSupportedException();
            public void CreateDirectory(bool recursive) => throw new NotSupportedException();
        }

        [Fact]
        public void AFolderWhoseContentsCannotBeListedIsNotDeleted()
        {
            var folder = new UnlistableFolder();

            // The listing error does not reach the caller: the call returns false and never calls
            // Delete.
            Assert.False(RepositoryTools.DeleteFromRepositoryFolder(folder, true, false));
            Assert.False(folder.Deleted);
        }
    }
}
