using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part054
{
    // 054's plug-in loaded inside the system session as a session loads its system applications
    // (ApplicationsManager.LoadApplication: the model's AssemblyLoader on the application's file):
    // the model's assembly cache registers its PluginLibrary to the end, its last step being the
    // process mail fields on the session's mail.
    public class ProcessesPluginTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public ProcessesPluginTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        [Fact]
        public void ProcessesApplication_LoadedInTheSystemSession_RegistersItsReferencesAndMailFields()
        {
            var application = ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.DOCs.Model.Processes.dll");

            new AssemblyLoader(application.AssemblyPath).LoadAssembly();

            Assert.Equal(typeof(ProcessesReference), ReferenceManager.GetReferenceType(ProcessesReference.ReferenceGuid));
            Assert.Equal(typeof(ProceduresReference), ReferenceManager.GetReferenceType(ProceduresReference.ReferenceGuid));
            Assert.Same(ProcessMailTaskFields.ProcessGuid, _connection.Mail.GetMailField(ProcessMailTaskFields.ProcessGuid.Name));
        }
    }
}
