using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using SelroLia.DOCs.Tests.Part038;
using Xunit;

namespace SelroLia.DOCs.Tests.Part077
{
    // WPF does not run here: the WPF parts' built assemblies are read instead. WPF finds a window or
    // a dictionary by its pack address in the assembly's <name>.g.resources, under the lower-cased
    // path with .baml.
    public class WpfResourcesTests
    {
        // program: the part folder and file name of the assembly, built in <root>/<part>/bin/<Configuration>.
        static Dictionary<string, byte[]> CompiledXaml(string program)
        {
            var parts = program.Split('/');
            var assembly = Assembly.ReflectionOnlyLoadFrom(WorkerProcess.BinOf(parts[0], parts[1]));
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                var result = new Dictionary<string, byte[]>();
                foreach (var name in reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key))
                {
                    reader.GetResourceData(name, out _, out byte[] data);
                    result[name] = data;
                }
                return result;
            }
        }

        // 028's StartupUri (Views\MainWindow.xaml), 077's dictionaries' addresses
        // (/SelroLia.DOCs.UI.Utils;component/Controls/...) and the windows' and controls' own
        // addresses (their folder below the part's src/).
        [Fact]
        public void CompiledXamlIsNamedByTheAddressesTheCodeUses()
        {
            var expected = new Dictionary<string, string[]>
            {
                ["028_SelroLiaDOCsDbObfuscatorUI/SelroLia.DOCs.DbObfuscatorUI.exe"] = new[] { "views/mainwindow.baml", "views/databasepropertiesview.baml" },
                ["047_SelroLiaDOCsInstanceFinderWpf/SelroLia.DOCs.InstanceFinder.Wpf.exe"] = new[] { "view/mainwindow.baml", "view/fullbackupsettingswindow.baml" },
                ["064_SelroLiaDOCsServerServerProfiler/ServerProfiler.exe"] = new[] { "profilerwindow.baml", "ui/authorizationwindow.baml", "ui/controls/tracecontrol.baml" },
                ["077_SelroLiaDOCsUIUtils/SelroLia.DOCs.UI.Utils.dll"] = new[] { "controls/barstyles.baml", "controls/styles.baml", "controls/selectwindowtemplate.baml" },
                ["084_SelroLiaPdmFrameworkLogin/SelroLia.PdmFramework.Login.dll"] = new[] { "loginview.baml", "changepasswordwindow.baml" },
            };

            foreach (var part in expected)
            {
                var compiled = CompiledXaml(part.Key);
                foreach (var name in part.Value)
                    Assert.Contains(name, compiled.Keys);
            }
        }

        // The templates 077's controls take by key from its dictionaries (BarManagerExtension,
        // ToolTipManager, TabItem, SelectWindow) and the elements SelectWindow looks for by name.
        [Fact]
        public void UiUtilsDictionariesHoldTheKeysTheControlsAskFor()
        {
            var compiled = CompiledXaml("077_SelroLiaDOCsUIUtils/SelroLia.DOCs.UI.Utils.dll");
            var expected = new Dictionary<string, string[]>
            {
                ["controls/barstyles.baml"] = new[] { "BarItemGlyphTemplate", "ToolTipDataTemplate", "ToolTipTextTemplate" },
                ["controls/styles.baml"] = new[] { "TabItemHeaderTemplate" },
                ["controls/selectwindowtemplate.baml"] = new[] { "SelectWindowTemplate", "contentPresenter", "buttonPanel", "okButton", "cancelButton" },
            };

            foreach (var dictionary in expected)
            {
                var baml = Encoding.UTF8.GetString(compiled[dictionary.Key]);
                foreach (var key in dictionary.Value)
                    Assert.Contains(key, baml);
            }
        }
    }
}
