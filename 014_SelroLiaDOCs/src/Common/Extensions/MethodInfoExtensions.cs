using System;
using System.Reflection;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class MethodInfoExtensions
	{
		/// <summary>
		/// The typed form of MethodInfo.CreateDelegate(Type), which .NET Framework lacks.
		/// </summary>
		public static TDelegate CreateDelegate<TDelegate>(this MethodInfo method)
			where TDelegate : Delegate
		{
			return (TDelegate)method.CreateDelegate(typeof(TDelegate));
		}
	}
}
