/*
 * Formats each element of an ICollection<T> with the element type's default formatter. Convert
 * builds a new TCreateCollection from the converted elements, while Modify changes the existing
 * elements in place. Mode is copied from the element formatter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers;

namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
	[DebuggerDisplay("{typeof(TCollection).Name}")]
	internal sealed class ICollectionFormatter<TResolver, TCollection, TCreateCollection, T> : Formatter<TResolver, TCollection> where TResolver : Resolver where TCollection : ICollection<T> where TCreateCollection : TCollection, new()
	{
		private readonly Formatter<TResolver, T> _formatter;

		private readonly ConstructorInfo _capacityCtor;

		public ICollectionFormatter()
		{
			_formatter = Formatter<TResolver, T>.Default;
			// The capacity constructor is looked up only in mode 0, where Convert builds new
			// collections.
			if (_formatter.Mode != default(FormatterMode))
			{
				return;
			}

			// Matches one int parameter named capacity, such as List<T>(int capacity). Otherwise
			// the parameterless constructor is used.
			_capacityCtor = typeof(TCreateCollection)
				.GetConstructors()
				.FirstOrDefault(c =>
				{
					var parameters = c.GetParameters();
					return parameters.Length == 1 && parameters[0].ParameterType == typeof(int) && parameters[0].Name == "capacity";
				});
		}
		public override FormatterMode Mode => _formatter.Mode;

		public override TCollection Convert(TCollection value, DateTimeKind toZone)
		{
			if (value == null)
			{
				return default(TCollection);
			}

			TCollection result;
			if (_capacityCtor != null)
			{
				// Preallocates to the source count; 10 elements give capacity 10.
				result = (TCollection)_capacityCtor.Invoke(new object[] { value.Count });
			}
			else
			{
				result = new TCreateCollection();
			}

			foreach (var i in value)
			{
				result.Add(_formatter.Convert(i, toZone));
			}

			return result;
		}

		/// <summary>
		/// A null collection is left alone. Each element is handed to the element formatter, which
		/// changes it without replacing it in the collection.
		/// </summary>
		public override void Modify(TCollection value, DateTimeKind toZone)
		{
			if (value == null)
			{
				return;
			}

			foreach (var i in value)
			{
				_formatter.Modify(i, toZone);
			}
		}
	}
}
