using System.Reflection;

[assembly: AssemblyTitle("SelroLia.DOCs.Utils.Extensions")]
[assembly: AssemblyVersion("18.0.3.0")]
