/*
 * Defines the RPC message for calls with no parameters or no result, plus static factories for its
 * generic counterparts. The non-generic wrapper carries no data, so one instance and one
 * already-completed task holding it are kept in static readonly fields. Its GetParameters yields
 * an empty array. The Create overloads take one to twelve values and let the compiler infer the
 * type arguments, so callers need not spell out the generic wrapper type. Each overload hands its
 * arguments, unchanged and in order, to the matching generic constructor.
 */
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
		/// <summary>
		/// Static field initializers run in textual order, so Instance must stay declared above
		/// TaskInstance. If they were swapped, TaskInstance would be built while Instance is still
		/// null and would hold a task whose result is null.
		/// </summary>
		public static readonly ParametersWrapper Instance = new ParametersWrapper();

		/// <summary>
		/// A completed task with the shared instance, for handlers that answer with no data.
		/// </summary>
		public static readonly Task<ParametersWrapper> TaskInstance = Task.FromResult(Instance);

		/// <summary>
		/// Wraps the values of a call, in parameter order.
		/// </summary>
		public static ParametersWrapper<T1> Create<T1>(T1 item1)
		{
			// Every overload builds a new wrapper on each call. Only the parameterless message is
			// shared.
			return new ParametersWrapper<T1>(item1);
		}

		/// <summary>
		/// The type arguments come from the values at the call site. For example, Create(5, "a")
		/// infers T1 = int and T2 = string and returns ParametersWrapper&lt;int, string&gt;.
		/// </summary>
		public static ParametersWrapper<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
		{
			return new ParametersWrapper<T1, T2>(item1, item2);
		}

		public static ParametersWrapper<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
		{
			return new ParametersWrapper<T1, T2, T3>(item1, item2, item3);
		}

		public static ParametersWrapper<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
		{
			return new ParametersWrapper<T1, T2, T3, T4>(item1, item2, item3, item4);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5>(item1, item2, item3, item4, item5);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6> Create<T1, T2, T3, T4, T5, T6>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6>(item1, item2, item3, item4, item5, item6);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7> Create<T1, T2, T3, T4, T5, T6, T7>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7>(item1, item2, item3, item4, item5, item6, item7);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8> Create<T1, T2, T3, T4, T5, T6, T7, T8>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8>(item1, item2, item3, item4, item5, item6, item7, item8);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9> Create<T1, T2, T3, T4, T5, T6, T7, T8, T9>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9>(item1, item2, item3, item4, item5, item6, item7, item8, item9);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> Create<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);
		}

		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> Create<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);
		}

		/// <summary>
		/// Twelve is the largest count covered here. A call with more values matches no Create
		/// overload.
		/// </summary>
		public static ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> Create<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12)
		{
			return new ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);
		}

		/// <summary>
		/// The empty message has no values to report, so its parameter list has zero entries.
		/// </summary>
		public object[] GetParameters()
		{
			// Array.Empty returns a cached zero-length array. Repeated calls allocate nothing, and
			// callers get an array of length 0, never null.
			return Array.Empty<object>();
		}
	}
}
