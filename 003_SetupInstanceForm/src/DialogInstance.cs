/*
 * Pairs an instance name with a version for display and comparison: equality needs both strings to
 * compare equal, hashing XORs their hashes, and ToString builds the display text.
 */
using System;
using System.Windows.Forms;
using WindowsInstaller;
using Microsoft.Win32;

namespace SetupInstanceForm
{
  public class DialogInstance
  {
    public DialogInstance()
    {
      Name = string.Empty;
      Version = string.Empty;
    }
    public DialogInstance(string name, string version)
    {
      Name = name;
      Version = version;
    }

    public string Name { get; set; }
    public string Version { get; set; }

    public override bool Equals(object obj)
    {
      DialogInstance di = obj as DialogInstance;
      if (di == null)
      {
        return false;
      }
      // string.Compare is case-sensitive, so names differing only in letter case are unequal.
      return string.Compare(Name, di.Name) == 0 && string.Compare(Version, di.Version) == 0;
    }

    public override int GetHashCode()
    {
      return Name.GetHashCode() ^ Version.GetHashCode();
    }

    /// <summary>
    /// Empty name gives empty text, no version gives just the name, otherwise the pattern gets name
    /// then version.
    /// </summary>
    public override string ToString()
    {
      if (string.IsNullOrEmpty(Name)) return string.Empty;
      if (string.IsNullOrEmpty(Version)) return Name;
      return string.Format(global::SetupInstanceForm.Resources.Rus.Resources.ExistInstanceNameAndVersion, Name, Version);
    }

  }
}
