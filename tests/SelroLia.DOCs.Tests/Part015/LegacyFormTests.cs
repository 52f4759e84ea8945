using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraWizard;
using SelroLia.DOCs.Converter;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part015
{
    // The CAD stand-in the tests reference has its own SelroLia.Control.
    using Control = System.Windows.Forms.Control;

    using Application = System.Windows.Forms.Application;
    using Resources = SelroLia.DOCs.Converter.Properties.Resources;

    // The legacy database import wizard opened as a host would open it (new LegacyForm run as the
    // application's form) and driven through its own controls. Its destination and source are
    // Microsoft SQL Server (or Oracle) databases, which do not run here, so the walk stays on the
    // first page (Next tests the destination's connection; see the README) and Cancel closes it.
    public class LegacyFormTests
    {
        static T Find<T>(Control parent, string name) where T : Control =>
            parent.Controls.Find(name, true).OfType<T>().Single();

        // The text of a Windows Forms message box (Mono keeps it in a field of its form).
        static string MessageText(Form box) =>
            box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))
                .Where(t => t != null && t != box.Text).OrderByDescending(t => t.Length).FirstOrDefault();

        // Runs the wizard; message boxes are closed and their texts kept.
        static void Drive(Form wizard, List<string> messages, params Func<bool>[] steps) =>
            WizardDriver.Drive(wizard, () =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != wizard).ToArray())
                {
                    messages.Add(MessageText(box));
                    box.Close();
                }
            }, steps);

        [Fact]
        public void OpensOnTheDestinationPageAndCancelCloses()
        {
            var wizard = new LegacyForm();
            var pages = Find<WizardControl>(wizard, "wizardControl");
            var cancel = pages.Controls.OfType<Button>().Single(b => b.Text == pages.CancelText);
            var messages = new List<string>();

            Assert.Equal(new[] { "wpDestinationServer", "wpSource", "wpOptions", "wpRefrences", "wpSelectArchivesStorage",
                "wpSetReferenceConvertToList", "wpFileServer", "wpArchvators", "wpProcess", "wpComplete" },
                pages.Pages.Cast<BaseWizardPage>().Select(p => p.Name));

            Drive(wizard, messages,
                () =>
                {
                    if (pages.SelectedPage?.Name != "wpDestinationServer")
                        return false;
                    // The destination is a SQL Server or Oracle database, as the source is.
                    Assert.Equal(new object[] { "Microsoft SQL Server", "Oracle" }, Find<ComboBoxEdit>(wizard, "cbPlatform").Properties.Items.Cast<object>());
                    Assert.Equal("18.0.3.0", Find<LabelControl>(wizard, "lcBuildNumber").Text);
                    // Server authentication opens the login fields.
                    var user = Find<TextEdit>(wizard, "teUser");
                    Find<RadioGroup>(wizard, "rbLogin").SelectedIndex = 1;
                    Assert.True(user.Enabled);
                    Find<RadioGroup>(wizard, "rbLogin").SelectedIndex = 0;
                    Assert.False(user.Enabled);
                    cancel.PerformClick();
                    return true;
                });

            Assert.Empty(messages);
            Assert.True(wizard.IsDisposed);
        }
    }
}
