/*
 * Pairs a CLR namespace with an assembly name, both required to be non-null, and prints them as
 * "Namespace, Assembly".
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	public class NamespaceInfo
	{
		public NamespaceInfo(string clrNamespace, string assemblyName)
		{
			if (clrNamespace == null)
			{
				throw new ArgumentNullException("namespace");
			}

			if (assemblyName == null)
			{
				throw new ArgumentNullException("assembly");
			}

			Namespace = clrNamespace;
			Assembly = assemblyName;
		}

		public string Namespace { get; private set; }
		public string Assembly { get; private set; }

		public override string ToString()
		{
			return $"{Namespace}, {Assembly}";
		}
	}
}
