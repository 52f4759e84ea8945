using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WindowsInstaller;
using Microsoft.Win32;


namespace SetupInstanceForm
{
  public class Instance
  { // информация об одном инстансе продукта
    // все данные, кот. будут записываться в реестр
    public string SourceUpgradeCode;  // СourceUpgradeCode, для кот. создался данный инстанс (для проверки совместимости версий)
    public string SourcePackageCode;  // SourcePackageCode, к которому относятся данные коды
    public string Name;               // спец.имя 1Cv8Clnt
    public string UpgradeCode;        // код обновления - одинаковый для всех версий одного продукта, но разный для инстанса - для Upgrade
    public string PackageCode;        // код установки
    public string ProductCode;        // код продукта
    public string ProductVersion;     // версия продукта, выбранная для инстанса по умолчанию
    public string ProductName;        // имя продукта для формирования путей
    public string ProductRegistry;    // путь в реестр - наличие ключа будет свидетельствовать об установке конкретной версии данного продукта
    public string ProductPlatform;    // платформа для данного ProductCode
    public Dictionary<string, string> Guids = new Dictionary<string, string>();

    /// <summary>
    /// CreateSubKey creates the instance key when it is missing. The defaults then supply fresh
    /// GUIDs, and those GUIDs are only saved by WriteToRegistry.
    /// </summary>
    public Instance(string InstanceName, RegistryKey InstancesKey, string sourceUpgradeCode, bool CloseInstancesKey, string sourceProductPlatform)
    { // создать объект на основе данных, полученных из реестра
      Name = InstanceName;
      RegistryKey InstanceKey = InstancesKey.CreateSubKey(InstanceName);

      SourceUpgradeCode = (string)InstanceKey.GetValue("SourceUpgradeCode", sourceUpgradeCode);
      // A random default means a new instance never matches the current package, so
      // UpdateInstanceCodes always issues new codes for it.
      SourcePackageCode = (string)InstanceKey.GetValue("SourcePackageCode", Guid.NewGuid().ToString("B").ToUpper());
      UpgradeCode = (string)InstanceKey.GetValue("UpgradeCode", Guid.NewGuid().ToString("B").ToUpper());
      PackageCode = (string)InstanceKey.GetValue("PackageCode", Guid.NewGuid().ToString("B").ToUpper());
      ProductCode = (string)InstanceKey.GetValue("ProductCode", Guid.NewGuid().ToString("B").ToUpper());
      ProductVersion = (string)InstanceKey.GetValue("ProductVersion", "");
      ProductName = (string)InstanceKey.GetValue("ProductName", "");
      ProductRegistry = (string)InstanceKey.GetValue("ProductRegistry", ""); 
      ProductPlatform = (string)InstanceKey.GetValue("ProductPlatform", sourceProductPlatform); 

      ReadGuids(InstanceKey);

      InstanceKey.Close();

      if (CloseInstancesKey)
      {
        InstancesKey.Close();
      }
    }

    private void ReadGuids(RegistryKey InstanceKey) // из реестра вычитываем закрепленные за инстансом новые Guids
    {

      RegistryKey GuidsKey = InstanceKey.CreateSubKey("Guids"); // раздел, куда запишутся закрепленные за инстансом гуиды
      Guids.Clear();
      // Each value name is an original component code, and its data is the GUID assigned to this
      // instance.
      string[] GuidsList = GuidsKey.GetValueNames(); // имена полей - изначальный ComponentCode
      foreach (string Guid in GuidsList)
      {
        Guids.Add(Guid, (string)GuidsKey.GetValue(Guid, System.Guid.NewGuid().ToString("B").ToUpper()));
      }

      GuidsKey.Close();

    }

    // создать инстанс на основе параметров запуска
    public Instance(Parameters Par)
      : this(Par.InstanceName, Instance.OpenInstancesRegistryKey(Par.SourceUpgradeCode), Par.SourceUpgradeCode, true, Par.SourceProductPlatform)
    {

      // Par.ProductName is read here. It is the same value as Conf.ProductName.
      if (Par.Conf.ConfigFileApplied && Par.Conf.ProductName != "")
      {
        ProductName = Par.ProductName;
      }
      else
      {
        // For example, instance "Test" with source name "App" gives "App (Test)".
        ProductName = string.Format("{1} ({0})", Name, Par.SourceProductName);
      }
    }

    // из данных инстанса записываем раздел в реестр
    public void WriteToRegistry()
    {
      // This is the same key the constructor read, so saved values are found again on the next
      // run.
      RegistryKey InstanceKey = OpenInstancesRegistryKey(SourceUpgradeCode + "\\" + Name);
      InstanceKey.SetValue("SourceUpgradeCode", SourceUpgradeCode, RegistryValueKind.String);
      InstanceKey.SetValue("SourcePackageCode", SourcePackageCode, RegistryValueKind.String);
 
      InstanceKey.SetValue("UpgradeCode", UpgradeCode, RegistryValueKind.String);
      InstanceKey.SetValue("PackageCode", PackageCode, RegistryValueKind.String);
      InstanceKey.SetValue("ProductCode", ProductCode, RegistryValueKind.String);
      InstanceKey.SetValue("ProductVersion", ProductVersion, RegistryValueKind.String);
      InstanceKey.SetValue("ProductName", ProductName, RegistryValueKind.String);
      InstanceKey.SetValue("ProductRegistry", ProductRegistry, RegistryValueKind.String);
      InstanceKey.SetValue("ProductPlatform", ProductPlatform, RegistryValueKind.String);
      WriteGuids(InstanceKey);
      InstanceKey.Close();
    }
    private void WriteGuids(RegistryKey InstanceKey) // из изначальных и закрепленных за инстансом новых Guids записываем в реестр
    {

      // The Guids subkey is deleted and recreated so that stale mappings are removed. It always
      // exists, because ReadGuids creates it.
      InstanceKey.DeleteSubKey("Guids"); // уничтожить пока раздел - там будут закрепленные за инстансом гуиды
      RegistryKey GuidsKey = InstanceKey.CreateSubKey("Guids"); // раздел, куда запишутся закрепленные за инстансом гуиды
      foreach (KeyValuePair<string, string> Guid in Guids)
      {
        GuidsKey.SetValue(Guid.Key, Guid.Value, RegistryValueKind.String);
      }

      GuidsKey.Close();

    }

    #region Interface with external datas

    /// <summary>
    /// An instance counts as installed only if the product key exists and its SetupProductName
    /// matches this instance's name. On a match, the installed version is read back.
    /// </summary>
    public bool IsInstalled()
    {
      if (!string.IsNullOrEmpty(ProductRegistry))
      {
        // Only "Win32" selects the 32-bit registry view. Any other platform, including an empty or
        // null one, uses the 64-bit view.
        RegistryKey MachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, string.Equals(ProductPlatform, "Win32", StringComparison.InvariantCultureIgnoreCase) ? RegistryView.Registry32 : RegistryView.Registry64);

        RegistryKey ProductKey1 = MachineKey.OpenSubKey(ProductRegistry, false);
        if (ProductKey1 != null)
        {
          if (ProductName == (string)ProductKey1.GetValue("SetupProductName", ""))
          {
            ProductVersion = (string)ProductKey1.GetValue("SetupProductVersion", "");
            ProductKey1.Close();
            return true;
          }
          else
          {
            ProductKey1.Close();
          }
        }
      }
      return false;
    }
    #endregion

    #region Static menbers

    public static bool IsInstalled(string ProductRegistry, string ProductName, string ProductPlatform)
    {
      if (string.IsNullOrEmpty(ProductRegistry))
        return false;

      RegistryKey MachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, string.Equals(ProductPlatform, "Win32", StringComparison.InvariantCultureIgnoreCase) ? RegistryView.Registry32 : RegistryView.Registry64);

      RegistryKey ProductKey1 = MachineKey.OpenSubKey(ProductRegistry, false);
      if (ProductKey1 == null)
        return false;

      string namer = (string)ProductKey1.GetValue("SetupProductName", "");
      ProductKey1.Close();

      if (namer != ProductName)
        return false;

      return true;
    }

    public static RegistryKey OpenInstancesRegistryKey(string sourceUpgradeCode)
    {
      // получить раздел реестра
      string CompanyName = "IxviVel";
      string ApplicationName = "Instanсes";
      string ЬarentKey = "SOFTWARE\\" + CompanyName + "\\" + ApplicationName + "\\" + sourceUpgradeCode;
      // The 32-bit view is always used, so instances are stored in one place whatever the process
      // or product bitness.
      RegistryKey HKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
      RegistryKey InstanceKey = HKLM.CreateSubKey(ЬarentKey); // открыть раздел в реестре на запись, если его нет, то создается

      return InstanceKey;
    }

    #endregion
  } // end class Instance

  /// <summary>
  /// Building this list removes registry entries for instances that are not installed.
  /// </summary>
  public class Instances : List<Instance>
  {
    public Instances(string SourceUpgradeCode, string SourceProductPlatform)
    {
      RegistryKey InstancesKey = Instance.OpenInstancesRegistryKey(SourceUpgradeCode);

      foreach (string InstanceName in InstancesKey.GetSubKeyNames())
      {
        Instance instance = new Instance(InstanceName, InstancesKey, SourceUpgradeCode, false, SourceProductPlatform);
        if (instance != null)
        {
          if (instance.IsInstalled())
          {
            Add(instance);
          }
          else
          { // удаляем не установленные инстансы
            // Deleting a subkey while its names are being enumerated is fine here, because
            // GetSubKeyNames returns a snapshot array.
            InstancesKey.DeleteSubKeyTree(InstanceName, false);
          }
        }
      }
      InstancesKey.Close();
    }
  }
}
