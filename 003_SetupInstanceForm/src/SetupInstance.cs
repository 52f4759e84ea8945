/*
 * Declares the two callback signatures the dialog uses to notify its owner.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;
using WindowsInstaller;


namespace SetupInstanceForm
{
   public delegate void ExitFormDelegate();
   public delegate void OkButtunClickDelegate(string InstanceName);

}
