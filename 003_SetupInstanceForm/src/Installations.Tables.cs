using System;
using System.Collections.Generic;
using WindowsInstaller;

namespace SetupInstanceForm
{
  partial class Installations
  {
    /// <summary>
    /// Current value of a Property table row, or null when the package has no such property.
    /// </summary>
    public string GetProperty(Database db, string PropertyName)
    {
      string Result = null;
      WindowsInstaller.View vw = ViewOpenAndExecute(db, "SELECT `Value` FROM `Property` WHERE `Property`='" + PropertyName + "'");
      Record rec = vw.Fetch();
      if (rec != null)
        Result = rec.get_StringData(1);
      ViewClose(vw);
      return Result;
    }

    /// <summary>
    /// Writes the value; the row is added when the package has no such property.
    /// </summary>
    public void SetProperty(Database db, string PropertyName, string Value)
    {
      try
      {
        if (GetProperty(db, PropertyName) == null)
          ViewClose(ViewOpenAndExecute(db, "INSERT INTO `Property` (`Property`, `Value`) VALUES ('" + PropertyName + "', '" + Value + "')"));
        else
          ViewClose(ViewOpenAndExecute(db, "UPDATE `Property` SET `Value`='" + Value + "' WHERE `Property`='" + PropertyName + "'"));
      }
      catch
      {
        parameters.Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_WriteProperty, PropertyName, parameters.DestMsiFile));
      }
    }

    /// <summary>
    /// Rewrites an existing property by the format: {0} is the argument, {1} the current value
    /// (for example "{1} ({0})" gives "App (Test)"). Returns the new value, or an empty string when
    /// the package has no such property, which is then left out.
    /// </summary>
    public string UpdateProperty(Database db, string PropertyName, string Format, string Argument)
    {
      string OldValue = GetProperty(db, PropertyName);
      if (OldValue == null)
        return "";
      string NewValue = String.Format(Format, Argument, OldValue);
      SetProperty(db, PropertyName, NewValue);
      return NewValue;
    }

    /// <summary>
    /// Replaces OldText with NewText inside an existing property. Returns the new value, or an
    /// empty string when the property is missing or does not contain OldText (nothing written).
    /// </summary>
    public string ReplaceProperty(Database db, string PropertyName, string OldText, string NewText)
    {
      string OldValue = GetProperty(db, PropertyName);
      if (string.IsNullOrEmpty(OldValue) || string.IsNullOrEmpty(OldText) || !OldValue.Contains(OldText))
        return "";
      string NewValue = OldValue.Replace(OldText, NewText);
      SetProperty(db, PropertyName, NewValue);
      return NewValue;
    }

    /// <summary>
    /// Opens a query on a table the package may lack (Upgrade, Shortcut ...); null when it has
    /// no such table.
    /// </summary>
    WindowsInstaller.View OpenTableView(Database db, string query)
    {
      try
      {
        return ViewOpenAndExecute(db, query);
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Gives every component its own ComponentId for this instance. The id used before for the
    /// same original id is kept in instance.Guids, so an update of the instance keeps its ids.
    /// </summary>
    public void UpdateComponentTable(Database db, Instance instance)
    {
      WindowsInstaller.View vw = OpenTableView(db, "SELECT `Component`, `ComponentId` FROM `Component`");
      if (vw == null)
        return;
      Record rec;
      while ((rec = vw.Fetch()) != null)
      {
        string SourceId = rec.get_StringData(2);
        // A component without an id is not registered by the installer and stays as it is.
        if (string.IsNullOrEmpty(SourceId))
          continue;
        string NewId;
        if (!instance.Guids.TryGetValue(SourceId, out NewId))
        {
          NewId = Guid.NewGuid().ToString("B").ToUpper();
          instance.Guids.Add(SourceId, NewId);
        }
        rec.set_StringData(2, NewId);
        vw.Modify(MsiViewModify.msiViewModifyUpdate, rec);
      }
      ViewClose(vw);
    }

    /// <summary>
    /// Rows that detect versions of the source product get the instance's upgrade code, so the
    /// instance upgrades only its own earlier versions. UpgradeCode is part of the key, so the
    /// rows are replaced.
    /// </summary>
    public void UpdateUpgradeTable(Database db, string UpgradeCode)
    {
      WindowsInstaller.View vw = OpenTableView(db, "SELECT * FROM `Upgrade` WHERE `UpgradeCode`='" + parameters.SourceUpgradeCode + "'");
      if (vw == null)
        return;
      var Records = new List<Record>();
      Record rec;
      while ((rec = vw.Fetch()) != null)
        Records.Add(rec);
      foreach (Record row in Records)
      {
        row.set_StringData(1, UpgradeCode);
        vw.Modify(MsiViewModify.msiViewModifyReplace, row);
      }
      ViewClose(vw);
    }

    /// <summary>
    /// Shortcut names carry the product name of the instance; a name without the source product
    /// name gets the instance name in brackets, so the shortcuts of copies differ.
    /// </summary>
    public void UpdateShortcutTable(Database db, Instance instance, string SourceProductName, string ProductName)
    {
      WindowsInstaller.View vw = OpenTableView(db, "SELECT `Shortcut`, `Name` FROM `Shortcut`");
      if (vw == null)
        return;
      Record rec;
      while ((rec = vw.Fetch()) != null)
      {
        string Name = rec.get_StringData(2);
        if (!string.IsNullOrEmpty(SourceProductName) && Name.Contains(SourceProductName))
          Name = Name.Replace(SourceProductName, ProductName);
        else
          Name = String.Format("{1} ({0})", instance.Name, Name);
        rec.set_StringData(2, Name);
        vw.Modify(MsiViewModify.msiViewModifyUpdate, rec);
      }
      ViewClose(vw);
    }

    /// <summary>
    /// Summary property 9 is the package code and 3 (subject) the product name.
    /// </summary>
    public void UpdateSummaryInfo(Database db, string PackageCode, string ProductName)
    {
      try
      {
        SummaryInfo si = db[2];
        si[9] = PackageCode;
        si[3] = ProductName;
        si.Persist();
      }
      catch
      {
        parameters.Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_WriteSummaryInfo, parameters.DestMsiFile));
      }
    }
  }
}
