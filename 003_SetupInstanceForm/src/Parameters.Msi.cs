using System;
using WindowsInstaller;

namespace SetupInstanceForm
{
  public partial class Parameters
  {
    /// <summary>
    /// Value of a row of the source package's Property table, or an empty string when the package
    /// has no such property.
    /// </summary>
    public string GetMsiProperty(string PropertyName)
    {
      string Result = "";
      WindowsInstaller.Database db = OpenMsiDatabase(SourceMsiFile, true);
      WindowsInstaller.View vw = db.OpenView("SELECT `Value` FROM `Property` WHERE `Property`='" + PropertyName + "'");
      vw.Execute(null);
      Record rec = vw.Fetch();
      if (rec != null)
        Result = rec.get_StringData(1);
      vw.Close();
      CloseMsiDatabase(db, SourceMsiFile);
      return Result;
    }
  }
}
