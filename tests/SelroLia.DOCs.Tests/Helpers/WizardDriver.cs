using System;
using System.Windows.Forms;

namespace SelroLia.DOCs.Tests.Helpers
{
    using Application = System.Windows.Forms.Application;

    /// <summary>
    /// Runs a Windows Forms wizard as its host does and drives it through its own controls.
    /// </summary>
    internal static class WizardDriver
    {
        /// <summary>
        /// Each step is tried on a timer until it says it is done; answerDialogs is called on a timer
        /// of its own, to answer the dialogs the wizard opens. A step that throws ends the run and
        /// fails the test with its number.
        /// </summary>
        public static void Drive(Form wizard, Action answerDialogs, params Func<bool>[] steps)
        {
            Exception failure = null;
            int index = 0;
            bool busy = false;
            using (var closer = new Timer { Interval = 200 })
            using (var timer = new Timer { Interval = 250 })
            {
                closer.Tick += (s, e) => answerDialogs();
                timer.Tick += (s, e) =>
                {
                    if (busy)
                        return;
                    busy = true;
                    try
                    {
                        if (index >= steps.Length)
                            throw new InvalidOperationException("The wizard stayed open after its last step");
                        if (steps[index]())
                            index++;
                    }
                    catch (Exception exception)
                    {
                        failure = exception;
                        timer.Stop();
                        closer.Stop();
                        Application.ExitThread();
                    }
                    busy = false;
                };
                wizard.Shown += (s, e) =>
                {
                    closer.Start();
                    timer.Start();
                };
                Application.Run(wizard);
            }
            if (failure != null)
                throw new Xunit.Sdk.XunitException("Step " + index + ": " + failure);
        }
    }
}
