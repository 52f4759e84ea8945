using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using WindowsInstaller;
using Microsoft.Win32;

namespace SetupInstanceForm
{
  partial class Installations
  {
    Parameters parameters;
    public Installations(Parameters pars)
    {
      parameters = pars;
    }


    public void PrepareToRun() // подготовка к инсталляции
    {

      // InstanceName is non-empty only when a config file supplied one.
      if (parameters.InstanceName != "") // запустили этот setup не как обычную инсталляцию, а готовым инстансом
      {
        // Must run before the database is opened, since every edit is made to DestMsiFile and the
        // source msi is left unchanged.
        CopyFilesToTempDirectory(); // копируем файлы во временный каталог

        Instance instance = new Instance(parameters);

        // Must run before the tables are edited, because they use the codes it sets.
        UpdateInstanceCodes(instance); // сформировать новые значения кодов

        Database db = parameters.OpenMsiDatabase(parameters.DestMsiFile, false); // откроем временный файл установки для исправления

        UpdateComponentTable(db, instance); // исправляем ComponentId во временном msi файле

        UpdatePropertyTable(db, instance); // корректируем таблицу Property
        UpdateUpgradeTable(db, instance.UpgradeCode); // корректируем таблицу Upgrade
        UpdateShortcutTable(db, instance, parameters.SourceProductName, instance.ProductName); // корректируем таблицу Shortcut

        UpdateSummaryInfo(db, instance.PackageCode, instance.ProductName); // записываем новые параметры в базу

        // The edits are committed before the registry is written.
        parameters.CloseMsiDatabase(db, parameters.DestMsiFile); // закрываем инсталляционную базу

        // Writes the registry only after the patched msi is saved.
        instance.WriteToRegistry(); // запись в реестр инстанс и гуиды
      }
      else // вызвали Setup без доп.параметров - вызываем как обычно
      {
        parameters.DestMsiFile = parameters.SourceMsiFile;
      }
    }

    public void UpdatePropertyTable(Database db, Instance instance)
    {
      UpdateProperty(db, "ProductCode",     "{0}", instance.ProductCode);
      UpdateProperty(db, "UpgradeCode",     "{0}", instance.UpgradeCode);
      UpdateProperty(db, "ProductName",     "{0}", instance.ProductName);

      // True only when the config file set a ProductName, because Instance then takes it as its
      // name. Otherwise the name is derived from the instance name.
      if (parameters.Conf.ProductName == instance.ProductName) // вычисляем путь до программы
      {
        // Tries to swap the source product name for the new one in the existing value. When that
        // gives an empty string, the value is built from the format instead.
        if (ReplaceProperty(db, "PRODUCTDIRECTORY", parameters.SourceProductName, instance.ProductName) == "")
          UpdateProperty(db, "PRODUCTDIRECTORY", "{1} ({0})", instance.Name);

        if (ReplaceProperty(db, "PRODUCTFOLDER", parameters.SourceProductName, instance.ProductName) == "")
          UpdateProperty(db, "PRODUCTFOLDER", "{1} ({0})", instance.Name);

        instance.ProductRegistry = ReplaceProperty(db, "ProductRegistry", parameters.SourceProductName, instance.ProductName); // путь до последней версии продукта в реестре при инсталляции другой версли как новой
        if (instance.ProductRegistry == "")
        {
          instance.ProductRegistry = UpdateProperty(db, "ProductRegistry", "{1}.{0}", instance.Name);
        }
      }
      else
      {// в остальных случаях
        UpdateProperty(db, "PRODUCTDIRECTORY", "{1} ({0})", instance.Name);
        UpdateProperty(db, "PRODUCTFOLDER", "{1} ({0})", instance.Name);
        instance.ProductRegistry = UpdateProperty(db, "ProductRegistry", "{1}.{0}", instance.Name);
      }

      UpdateProperty(db, "ProductRegistryShort", "{1}.{0}", instance.Name);
      SetProperty(db, "Instance", instance.Name);
    }

    public WindowsInstaller.View ViewOpenAndExecute(Database db, string query)
    {
      WindowsInstaller.View vw = db.OpenView(query);
      vw.Execute(null);
      return vw;
    }

    public void ViewClose(WindowsInstaller.View vw)
    {
      vw.Close();
      if (System.Runtime.InteropServices.Marshal.IsComObject(vw)) System.Runtime.InteropServices.Marshal.ReleaseComObject(vw);
    }

    public void UpdateInstanceCodes(Instance instance) // для другого пакета установки формируем новые коды
    {
      // The stored codes belong to a different source package, so a new package code and product
      // code are made, and the component GUIDs used with them are discarded.
      if (instance.SourcePackageCode != parameters.SourcePackageCode)
      {
        instance.SourcePackageCode = parameters.SourcePackageCode;
        instance.ProductVersion = parameters.SourceProductVersion;
        // Format "B" is a braced GUID, upper-cased here, for example
        // {0F8FAD5B-D9CB-469F-A165-70867728950E}.
        instance.PackageCode = Guid.NewGuid().ToString("B").ToUpper();
        instance.ProductCode = Guid.NewGuid().ToString("B").ToUpper();
        instance.Guids.Clear();
      }
    }

    /// <summary>
    /// Запуск msiexec после формирования файла msi
    /// </summary>
    public void RunMsiExec()
    {
      // The path is quoted so it can contain spaces. Text from the config file is added after the
      // fixed arguments.
      parameters.MsiProcess = System.Diagnostics.Process.Start("msiexec.exe", "/i\"" + parameters.DestMsiFile + "\" MUSTUSESETUPEXE=0 " + parameters.MsiExecParameters);
    }

    #region Copying files to temp directory
    public void CopyFilesToTempDirectory()
    {
      if (parameters.SourceMsiFile != null)
      {
        try
        {
          // Copy does not overwrite. The temp folder was just created, so the destination should
          // not exist yet.
          System.IO.File.Copy(parameters.SourceMsiFile, parameters.DestMsiFile);
        }
        catch
        {
          parameters.Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_CopyFile, parameters.SourceMsiFile, parameters.DestMsiFile));
        }
      }

      if (parameters.SourceCabFile != null)
      {
        try
        {
          System.IO.File.Copy(parameters.SourceCabFile, parameters.DestCabFile);
        }
        catch
        {
          parameters.Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_CopyFile, parameters.SourceCabFile, parameters.DestCabFile));
        }
      }
    }

    #endregion


  }
}
