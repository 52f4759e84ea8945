using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Libraries;
using SelroLia.DOCs.References.ClassSyncRules;
using SelroLia.DOCs.References.MasterDataBindings;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.References.ReferenceSyncRules;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part053
{
    // LibraryElementManager in the system session on the setup's Libraries.xml: a data-exchange rule
    // that makes Parts of Standard parts, the library of Standard parts and its usage rule for Parts.
    public class LibraryElementManagerTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        static readonly Guid StandardParts = new Guid("964dd376-1f3a-4b12-a065-57ed9f22d376"), StandardPart = new Guid("bf792544-78c9-4fc8-ad22-c8716920ae59");
        static readonly Guid Parts = new Guid("2c8fc9d3-1690-408e-b383-0ff6076a4333"), Part = new Guid("8043e45c-e0a4-42b8-93c3-b05f4070f991");
        static readonly Guid Name = new Guid("07110360-d93f-489e-9427-6313cbea61ac"), PartName = new Guid("06b99937-8d4f-4f45-b184-b893da4f62eb");
        static readonly Guid RuleClass = new Guid("28569d3e-b48b-4a68-9190-ef5a4ac53c8f"), ReferenceRuleClass = new Guid("04010826-0ac3-4fe6-8b23-4db4b834a76e"), ClassRuleClass = new Guid("4b61e104-7be3-4bf4-86d9-385cf29f3727");

        readonly ServerConnection _connection;

        public LibraryElementManagerTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        [Fact]
        public void TheManagerCreatesPartsFromLibraryElementsThroughItsUsageRule()
        {
            new AssemblyLoader("SelroLia.DOCs.Model.Libraries.dll").LoadAssembly();
            var catalog = _connection.ReferenceCatalog;

            var parts = catalog.Find(Parts).CreateReference();
            foreach (var name in new[] { "Shaft", "Gear" })
            {
                var part = parts.CreateReferenceObject(parts.Classes.Find(Part));
                part[PartName].Value = name;
                part.EndChanges();
            }

            var standardParts = catalog.Find(StandardParts).CreateReference();
            var element = standardParts.CreateReferenceObject(standardParts.Classes.Find(StandardPart));
            element[Name].Value = "Bolt M6";
            element.EndChanges();
            var nut = standardParts.CreateReferenceObject(standardParts.Classes.Find(StandardPart));
            nut[Name].Value = "Nut M6";
            nut.EndChanges();

            var bindings = catalog.Find(MasterDataBindingReference.ReferenceId).CreateReference();
            var binding = Assert.IsType<MasterDataBindingReferenceObject>(bindings.CreateReferenceObject(bindings.Classes.Find(RuleClass)));
            var referenceRule = binding.CreateListObject(MasterDataBindingReferenceObject.RelationKeys.ReferenceSyncRules, ReferenceRuleClass);
            referenceRule[DatasetSyncRuleReferenceObject.FieldKeys.Path].Value = "[" + StandardParts + "]";
            referenceRule[DatasetSyncRuleReferenceObject.FieldKeys.ExternalPath].Value = "[" + Parts + "]";
            var classRule = referenceRule.CreateListObject(DatasetSyncRuleReferenceObject.RelationKeys.ClassSyncRules, ClassRuleClass);
            classRule[ClassSyncRuleReferenceObject.FieldKeys.ClassPath].Value = "[" + StandardPart + "]";
            classRule[ClassSyncRuleReferenceObject.FieldKeys.ExternalClassPath].Value = "[" + Part + "]";
            classRule.EndChanges();
            var parameterRule = referenceRule.CreateListObject(DatasetSyncRuleReferenceObject.RelationKeys.ParameterSyncRules, ParameterSyncRuleReferenceObject.ClassKeys.ParameterSyncRule);
            parameterRule[ParameterSyncRuleReferenceObject.FieldKeys.Path].Value = parameterRule[ParameterSyncRuleReferenceObject.FieldKeys.ExternalPath].Value = "[Name]";
            parameterRule.EndChanges();
            referenceRule.EndChanges();
            binding.EndChanges();

            var libraries = new LibraryReference(_connection);
            var library = (LibraryReferenceObject)libraries.CreateReferenceObject(libraries.Classes.Library);
            library.Library.Value = StandardParts;
            library.EndChanges();

            var usageRules = new LibraryElementsUsageRulesReference(_connection);
            var usageRule = (LibraryElementsUsageRulesReferenceObject)usageRules.CreateReferenceObject(usageRules.Classes.LibraryElementUsageRule);
            usageRule.Library.Value = StandardParts;
            usageRule.TargetReference.Value = Parts;
            usageRule.UsageRuleLink = binding;
            usageRule.EndChanges();

            var manager = new LibraryElementManager(library, catalog.Find(Parts).CreateReference(), _connection);
            manager.Initialize();

            // The usage rule's data-exchange rule is read through its link, and the session's user is
            // the system user.
            Assert.Equal(binding.Guid, Assert.Single(manager.UsageRuleObjects).Guid);
            Assert.Equal("System", _connection.ClientView.GetUser().ToString());
            // The rule's class rule (read back with its lists) maps each element to a Part, which the
            // data-exchange rule makes and saves in Parts with the element's name (its parameter rule;
            // with one, a Part made from the element before is first looked for, by that name and through
            // its lib_ link, and the recycle bin is searched for it): the Parts already there are neither.
            var result = manager.CreateLibraryElementBySystem(element, null);
            Assert.Equal(ResultType.CreatedObject, result.ResultType);
            Assert.Null(result.ErrorString);
            Assert.Equal(Part, result.ResultObject.ReferenceObject.Class.Guid);
            Assert.Equal("Bolt M6", result.ResultObject.ReferenceObject.ToString());
            Assert.Equal("Nut M6", manager.CreateLibraryElementBySystem(nut, null).ResultObject.ReferenceObject.ToString());
            // The same element again, either way, finds the Part made for it through that link: Parts has
            // no complex hierarchy, so the rule is run again and updates that Part.
            foreach (var again in new[] { manager.CreateLibraryElementBySystem(element, null), manager.CreateLibraryElementBySystemAsync(element, null, default).GetAwaiter().GetResult() })
            {
                Assert.Null(again.ErrorString);
                Assert.Equal(result.ResultObject.ReferenceObject.Guid, again.ResultObject.ReferenceObject.Guid);
            }
            Assert.Equal(new[] { "Bolt M6", "Gear", "Nut M6", "Shaft" }, catalog.Find(Parts).CreateReference().Objects.Select(o => o.ToString()).OrderBy(n => n));
        }
    }
}
