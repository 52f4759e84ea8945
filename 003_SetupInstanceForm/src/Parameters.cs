/*
 * Gathers what the setup run needs from the package directory: it finds the first .msi (required)
 * and .cab (optional), reads the package code and several properties from the .msi, creates a
 * fresh temp directory and plans copies there, exports the Binary table into it, and applies an
 * optional XML .conf file. Any failure shows a message through Errors and ends the process.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics;
using WindowsInstaller;
using Microsoft.Win32;
using System.Reflection;

namespace SetupInstanceForm
{
  public partial class Parameters
  {
    public string SourceMsiFile;
    public string SourceCabFile;
    public string SourceUpgradeCode;
    public string SourcePackageCode;
    public string SourceProductVersion;
    public string SourceProductName;
    public string SourceProductRegistry;
    public string SourceProductPlatform;
    public string ProductName;
    public string DestMsiFile;
    public string DestCabFile;
    public DirectoryInfo DestDirectoryInfo;
    public string InstanceName;
    public string InstanceNamePolicy;
    /// <summary>
    /// Static flag raised by the serializer's unknown-node and unknown-attribute handlers;
    /// ReadConfFile checks it after deserializing.
    /// </summary>
    static bool ErrorXmlReading;
    private string ConfigFileName;
    public string MsiExecParameters;
    private int init_error;
    public int InitError { set { init_error = value; } get { return init_error; } }
    public Configuration Conf;
    public Installer installer;
    public Errors Error;
    public Process MsiProcess;

    
    /// <summary>
    /// Order matters: the .msi must be found before it is read, and the temp directory must exist
    /// before ExportMsiTable writes into DestDirectoryInfo.
    /// </summary>
    public Parameters(string SourceDirectory)
    {
      Error = new Errors(); // готовим потребителей для сообщения об ошибках
      
      installer = new WindowsInstallerClass() as Installer;  // получаем ссылку на сервис установщика
      SourceMsiFile = FindFile(SourceDirectory, "*.msi"); // ищем в каталоге файл msi
      // No package means nothing to install, so the run ends here.
      if (SourceMsiFile == null)
      {
        Error.ExitMessage(Resources.Rus.Resources.Error_MsiFileNotFound);
      }
      // A missing .cab leaves SourceCabFile null, and then no cab destination is planned or
      // copied.
      SourceCabFile = FindFile(SourceDirectory, "*.cab"); // ищем в каталоге файл cab (необязательный)

      SourcePackageCode     = GetSourcePackageCode();
      SourceUpgradeCode     = GetMsiProperty("UpgradeCode");
      SourceProductVersion  = GetMsiProperty("ProductVersion");
      SourceProductName     = GetMsiProperty("ProductName");
      SourceProductRegistry = GetMsiProperty("ProductRegistry");
      SourceProductPlatform = GetMsiProperty("Platform");
      InstanceNamePolicy = GetMsiProperty("InstanceNamePolicy");

      PrepareTempDirectory(); // создаем временный каталог где будет идти работа

      ExportMsiTable("Binary");
      InstanceName = "";
      MsiProcess = null;

      // Values from an applied config file replace the empty InstanceName; without one,
      // ProductName and MsiExecParameters stay null.
      Conf = ReadConfFile();
      if (Conf.ConfigFileApplied) // прочитан файл конфигурации
      {
        InstanceName = Conf.InstanceName; // имя экземпляра и параметры из файла конфигурации
        ProductName = Conf.ProductName;
        MsiExecParameters = Conf.MsiExecParameters;
      }

     }

    private string FindFile(string FindDirectory, string FindPattern)
    {
      // Only the top directory is searched; with several matches the first returned name is used,
      // and none gives null.
      string[] Files = System.IO.Directory.GetFiles(FindDirectory, FindPattern, SearchOption.TopDirectoryOnly);
      if (Files.Length == 0)
      { return null; }
      else
      { return Files[0]; }
    }

    public void PrepareTempDirectory()
    {
      // A random name under the temp path with a trailing backslash, so file names can be appended
      // directly; one retry on collision, then exit.
      string newDir = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName() + @"\";
      if (System.IO.Directory.Exists(newDir))
      {
        newDir = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName() + @"\";
        if (System.IO.Directory.Exists(newDir))
        {
          Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_CreateTempDir, newDir));
        }
      }
      try
      {
        DestDirectoryInfo = System.IO.Directory.CreateDirectory(newDir);
      }
      catch
      {
        Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_CreateTempDir, newDir));
      }
      // Destination paths keep the source file names inside the new directory, e.g. a source
      // setup.msi becomes setup.msi under the new temp folder.
      if (SourceMsiFile != null)
      {
        DestMsiFile = newDir + Path.GetFileName(SourceMsiFile);
      }
      if (SourceCabFile != null)
      {
        DestCabFile = newDir + Path.GetFileName(SourceCabFile);
      }
    }

    /// <summary>
    /// Commits pending changes before releasing the COM object; a failure in either step ends the
    /// run.
    /// </summary>
    public void CloseMsiDatabase(WindowsInstaller.Database db, string MsiFile)
    {
      try
      {
        db.Commit();
        if (System.Runtime.InteropServices.Marshal.IsComObject(db)) System.Runtime.InteropServices.Marshal.ReleaseComObject(db);
      }
      catch
      {
        Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_CloseMsiDatabase, MsiFile));
      }
    }

    /// <summary>
    /// Transact mode keeps edits until Commit in CloseMsiDatabase; on failure ExitMessage ends the
    /// process instead of returning null.
    /// </summary>
    public WindowsInstaller.Database OpenMsiDatabase(string MsiFile, bool ReadOnly)
    {
      WindowsInstaller.Database db = null;
      try
      {
        if (ReadOnly)
        {
          db = installer.OpenDatabase(MsiFile, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
        }
        else
        {
          db = installer.OpenDatabase(MsiFile, MsiOpenDatabaseMode.msiOpenDatabaseModeTransact);
        }
      }
      catch
      {
        if (ReadOnly)
        {
          Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_OpenMsiForReadOnly, MsiFile));
        }
        else
        {
          Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_OpenMsiForReadWrite, MsiFile));
        }
      }
      return db;
    }

    /// <summary>
    /// Writes the table from the source package as TableName.ibd into the temp directory, e.g.
    /// Binary.ibd.
    /// </summary>
    public void ExportMsiTable(string TableName)
    {
      WindowsInstaller.Database db = OpenMsiDatabase(SourceMsiFile, true);
      db.Export(TableName, DestDirectoryInfo.FullName, TableName + ".ibd");
      CloseMsiDatabase(db, SourceMsiFile);
    }

    public string GetSourcePackageCode()
    {
      // Reads summary property 9 as text from the source package; any read failure ends the run.
      string Result = "";
      WindowsInstaller.Database db = OpenMsiDatabase(SourceMsiFile, true);
      try
      {
        SummaryInfo si = db[1];
        Result = si[9].ToString();
      }
      catch
      {
        Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_ReadPackageCode, SourceMsiFile));
      }
      CloseMsiDatabase(db, SourceMsiFile);
      return Result;
    }

    /// <summary>
    /// Any element or attribute not mapped to Configuration marks the config file as bad.
    /// </summary>
    private static void serializer_UnknownNode
   (object sender, XmlNodeEventArgs e)
    {
      ErrorXmlReading = true;
    }
    private static void serializer_UnknownAttribute
   (object sender, XmlAttributeEventArgs e)
    {
      ErrorXmlReading = true;
      System.Xml.XmlAttribute attr = e.Attr;
    }

    Configuration ReadConfFile()
    {
      Configuration cfg = new Configuration();
      // The config file sits beside the running assembly with its extension changed, e.g.
      // setup.exe gives setup.conf.
      ConfigFileName = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".conf");
      if (File.Exists(ConfigFileName))
      {
        try
        {
          XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
          serializer.UnknownNode +=
            new XmlNodeEventHandler(serializer_UnknownNode);
          serializer.UnknownAttribute +=
            new XmlAttributeEventHandler(serializer_UnknownAttribute);
          FileStream fs = File.OpenRead(ConfigFileName);
          cfg = (Configuration)serializer.Deserialize(fs);
          fs.Close();

          // Unknown content aborts the run; only a fully recognized file sets ConfigFileApplied.
          if (ErrorXmlReading)
          {
            Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_ReadConfFile, ConfigFileName));
          }
          else
          {
            cfg.ConfigFileApplied = true;
          }
        }
        catch
        {
          Error.ExitMessage(String.Format(Resources.Rus.Resources.Error_ReadConfFile, ConfigFileName));
        }
      }
      return cfg;
    }

  }

}
