using System;
using System.Xml.Serialization;

namespace SetupInstanceForm
{
  [Serializable]
  [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
  [System.Diagnostics.DebuggerStepThrough]
  [System.ComponentModel.DesignerCategory("code")]
  [XmlRoot(Namespace = "", IsNullable = true)]
  public class Configuration
  {
    public bool ConfigFileApplied;

    [XmlAttribute]
    public string InstanceName { get; set; }

    [XmlAttribute]
    public string ProductName { get; set; }

    [XmlAttribute]
    public string MsiExecParameters { get; set; }

    public Configuration()
    {
      InstanceName = "";
      ProductName = "";
      MsiExecParameters = "";
      ConfigFileApplied = false;
    }
  }
}
