/*
 * Collects error lines, shows them in one error box titled with the running executable's name,
 * then kills the current process.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace SetupInstanceForm
{
  public class Errors
  {
    string message;

    public Errors()
    {
      message = "";
    }

    public void AddString(string Message)
    {
      // Entries are joined by newlines, e.g. "a" then "b" gives a, newline, b.
      if (message != "") message += "\n";
      message += Message;
    }

    public void ExitMessage(string Message)
    {
      AddString(Message);
      MessageBox.Show(String.Format(Resources.Rus.Resources.Error_Pattern, Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location), message),
                      String.Format(Resources.Rus.Resources.Error_Title, Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location)),
                      MessageBoxButtons.OK, MessageBoxIcon.Error);
      // Ends the run right after the box is closed.
      Process.GetCurrentProcess().Kill();
    }
  }
}
