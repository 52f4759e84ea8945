/*
 * Internal contract that runs a method by name with named parameters.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Macros.Interfaces
{
	internal interface IMacroProxyExecutor
	{
		void Run(string method, Dictionary<string, object> parameters);
	}
}
