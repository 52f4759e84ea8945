using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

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

		/// <summary>
		/// A completed task with the shared instance, for handlers that answer with no data.
		/// </summary>
		public static readonly Task<ParametersWrapper> TaskInstance = Task.FromResult(Instance);

		/// <summary>
		/// Wraps one value.
		/// </summary>
		public static ParametersWrapper<T1> Create<T1>(T1 item1)
		{
			return new ParametersWrapper<T1>(item1);
		}

		public object[] GetParameters()
		{
			return Array.Empty<object>();
		}
	}
}
