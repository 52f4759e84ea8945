using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Data
{
	/// <summary>
	/// Message of a call without parameters (or without a result). It carries nothing, so one
	/// shared instance serves every call.
	/// </summary>
	[DataContract]
	public sealed class ParametersWrapper : IParametersWrapper
	{
		public static readonly ParametersWrapper Instance = new ParametersWrapper();

		public object[] GetParameters()
		{
			return Array.Empty<object>();
		}
	}
}
