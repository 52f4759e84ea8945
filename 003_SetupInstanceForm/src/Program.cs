/*
 * Runs a Windows Installer setup either directly or through an instance-selection dialog, then
 * cleans up. Main builds one Parameters object from the startup folder, shares it with the dialog,
 * and reads the installed instances. If Parameters already carries an instance name, no dialog
 * appears and msiexec starts at once. Otherwise the dialog's OK handler writes the chosen name
 * into Parameters and creates and prepares Installation before the form closes, and msiexec runs
 * only when the dialog ends with OK. ExitApplication always runs last.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace SetupInstanceForm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Pars = new Parameters(Application.StartupPath);

            var instances = new Instances(Pars.SourceUpgradeCode, Pars.SourceProductPlatform);

            if (!string.IsNullOrEmpty(Pars.InstanceName))
            {
                Installation = new Installations(Pars);
                Installation.PrepareToRun();
                Installation.RunMsiExec();

            }
            else
            {
                var form = new SetupInstanceForm(instances, Pars);

                form.OkButtunClick += new OkButtunClickDelegate(form_OkButtunClick);
                form.ExitForm      += new ExitFormDelegate(form_ExitForm);
                Application.Run(form);
                // The form has closed by now; this releases its header bitmap, whether it came
                // from a file or from resources.
                form.DisposeBackgroundImage();
                if (form.DialogResult == DialogResult.OK)
                    Installation.RunMsiExec();
            }

            ExitApplication();
        }

        static void form_OkButtunClick(string InstanceName)
        {
            Pars.InstanceName = InstanceName;
            Installation = new Installations(Pars);
            Installation.PrepareToRun();
        }

        static void form_ExitForm()
        {

        }
        static private void ExitApplication()
        {
            // Polls in 100 ms steps until msiexec exits, so the temporary directory is deleted
            // only after that process has ended.
            if (Pars.MsiProcess != null) do { } while (!Pars.MsiProcess.WaitForExit(100));
            try
            {
                if (Pars.DestDirectoryInfo != null)
                    Pars.DestDirectoryInfo.Delete(true);
            }
            catch
            {
                // A failed first delete is retried once after half a second. If the retry also
                // fails, the error message names the directory's full path.
                try
                {
                    Thread.Sleep(500);
                    if (Pars.DestDirectoryInfo != null)
                        Pars.DestDirectoryInfo.Delete(true);
                }
                catch
                {
                    Pars.Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_DeleteTempDir, Pars.DestDirectoryInfo.FullName));
                }
            }
        }

        private static Parameters Pars;
        private static Installations Installation;
    }
}
