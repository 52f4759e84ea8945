/*
 * Converts the date-time content of container values (dictionaries, enumerables, lists, nullables,
 * key/value pairs, objects and tuples of one to seven items) to a target DateTimeKind by walking
 * each container and handing every element to another formatter or to the statically imported
 * Transform. Each element type's formatter comes from Formatter<TResolver, T>.Default, so
 * formatters nest: a dictionary formatter calls a pair formatter, which transforms key and value.
 * Formatters whose Mode is Convert return a result from Convert and throw NotSupportedException
 * from Modify. The list and enumerable formatters take their Mode from their element formatter and
 * also support Modify.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using static SelroLia.DOCs.RPC.ObjectSubstitute.ObjectSubstituteConvert;

namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
	using Common.Extensions;
	using Resolvers;
	
	/// <summary>
	/// Builds a new TCreateDictionary and fills it with each source pair after conversion; the
	/// source dictionary is only read.
	/// </summary>
	internal sealed class IDictionaryFormatter<TResolver, TDictionary, TCreateDictionary, TKey, TValue> : Formatter<TResolver, TDictionary>
		where TResolver : Resolver
		where TDictionary : IDictionary<TKey, TValue>
		where TCreateDictionary : TDictionary, new()
	{
		readonly Formatter<TResolver, KeyValuePair<TKey, TValue>> _formatter;
		readonly ConstructorInfo _capacityCtor;

		public IDictionaryFormatter()
		{
			// Keys and values are never converted here directly; each whole pair goes through the
			// pair formatter resolved for TResolver.
			_formatter = Formatter<TResolver, KeyValuePair<TKey, TValue>>.Default;

			// Convert below only calls _formatter.Convert, so a pair formatter in any other mode
			// is rejected when this formatter is built, with that mode's name as the message.
			if (_formatter.Mode != FormatterMode.Convert)
			{
				throw new NotSupportedException(_formatter.Mode.EnumToString());
			}

			// Looks for a public constructor with a single Int32 parameter named "capacity", as
			// Dictionary<TKey, TValue> has; if none matches, the field stays null and Convert uses
			// the parameterless constructor.
			_capacityCtor = typeof(TCreateDictionary).GetConstructors().FirstOrDefault(c =>
			{
				var p = c.GetParameters();

				return p.Length == 1 && p[0].ParameterType == typeof(Int32) && p[0].Name == "capacity";
			});
		}

		public override FormatterMode Mode => FormatterMode.Convert;

		public override TDictionary Convert(TDictionary value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return default;
			}
			else
			{
				TCreateDictionary result;

				if (_capacityCtor != null)
				{
					// Presizes the result to the source count, e.g. a source of 10 pairs gives a
					// result created with capacity 10.
					result = (TCreateDictionary)_capacityCtor.Invoke(new object[] { value.Count });
				}
				else
				{
					result = new TCreateDictionary();
				}

				foreach (var pair in value)
				{
					// Adds through ICollection<KeyValuePair<TKey, TValue>>; if the target rejects
					// duplicate keys, as Dictionary does, two keys that convert to the same value
					// make this Add throw.
					result.Add(_formatter.Convert(pair, toZone));
				}

				return result;
			}
		}
		public override void Modify(TDictionary value, DateTimeKind toZone)
		{
			// Pairs are only ever replaced, never changed in place, so there is no in-place path
			// for a dictionary.
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Copies any sequence into a fresh TCreateEnumerable, converting each element; Mode mirrors
	/// the element formatter so callers can pick Convert or Modify to suit it.
	/// </summary>
	internal sealed class IEnumerableFormatter<TResolver, TEnumerable, TCreateEnumerable, T> : Formatter<TResolver, TEnumerable>
		where TResolver : Resolver
		where TEnumerable : IEnumerable<T>
		where TCreateEnumerable : TEnumerable, ICollection<T>, new()
	{
		readonly Formatter<TResolver, T> _formatter = Formatter<TResolver, T>.Default;

		public override FormatterMode Mode => _formatter.Mode;

		public override TEnumerable Convert(TEnumerable value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return default;
			}
			else
			{
				// Elements are added in enumeration order with no presizing; a null source gives
				// default rather than an empty collection.
				var result = new TCreateEnumerable();

				foreach (var i in value)
				{
					result.Add(_formatter.Convert(i, toZone));
				}

				return result;
			}
		}
		public override void Modify(TEnumerable value, DateTimeKind toZone)
		{
			// A null sequence is skipped; otherwise each element is passed to the element
			// formatter's Modify and the sequence itself is left as it is.
			if (value != null)
			{
				foreach (var i in value)
				{
					_formatter.Modify(i, toZone);
				}
			}
		}
	}
	/// <summary>
	/// Handles one key/value pair; KeyValuePair exposes no setters, so a new pair is built from the
	/// transformed key and value.
	/// </summary>
	internal sealed class KeyValuePairFormatter<TResolver, TKey, TValue> : Formatter<TResolver, KeyValuePair<TKey, TValue>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override KeyValuePair<TKey, TValue> Convert(KeyValuePair<TKey, TValue> value, DateTimeKind toZone)
		{
			// Key and value are transformed separately, each with its own static type, so a
			// DateTime key and a string value are treated independently.
			var key = Transform(value.Key, toZone);
			var val = Transform(value.Value, toZone);

			return new KeyValuePair<TKey, TValue>(key, val);
		}
		public override void Modify(KeyValuePair<TKey, TValue> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Unlike IEnumerableFormatter, works on the list that was passed in instead of building a
	/// copy.
	/// </summary>
	internal sealed class ListFormatter<TResolver, T> : Formatter<TResolver, List<T>>
		where TResolver : Resolver
	{
		readonly Formatter<TResolver, T> _formatter = Formatter<TResolver, T>.Default;

		public override FormatterMode Mode => _formatter.Mode;

		public override List<T> Convert(List<T> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			else
			{
				// Each slot is overwritten in place and the same instance is returned, so the
				// caller's list holds the converted elements afterwards; indexing is used because
				// a foreach variable can't be assigned.
				for (int i = 0; i < value.Count; i++)
				{
					value[i] = _formatter.Convert(value[i], toZone);
				}

				return value;
			}
		}
		public override void Modify(List<T> value, DateTimeKind toZone)
		{
			if (value != null)
			{
				for (int i = 0; i < value.Count; i++)
				{
					// Modify leaves the slots untouched and relies on the element formatter to
					// change each element itself.
					_formatter.Modify(value[i], toZone);
				}
			}
		}
	}
	/// <summary>
	/// null stays null; a value is unwrapped, converted by the formatter for T and wrapped again.
	/// </summary>
	internal sealed class NullableFormatter<TResolver, T> : Formatter<TResolver, T?>
		where TResolver : Resolver
		where T : struct
	{
		readonly Formatter<TResolver, T> _formatter = Formatter<TResolver, T>.Default;

		/// <summary>
		/// Always Convert, whatever the inner formatter's mode, because Modify below throws and
		/// Convert is the only working path.
		/// </summary>
		public override FormatterMode Mode => FormatterMode.Convert;

		public override T? Convert(T? value, DateTimeKind toZone)
		{
			if (!value.HasValue)
			{
				return null;
			}
			else
			{
				return _formatter.Convert(value.Value, toZone);
			}
		}
		public override void Modify(T? value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Handles values typed only as Object by passing them unchanged to NonGeneric.Transform, with
	/// no null check of its own.
	/// </summary>
	internal sealed class ObjectFormatter<TResolver> : Formatter<TResolver, Object>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Object Convert(Object value, DateTimeKind toZone)
		{
			return NonGeneric.Transform(value, toZone);
		}
		public override void Modify(Object value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Tuple items are read-only, so the tuple is rebuilt; Tuple.Create infers T1 from Transform's
	/// result type.
	/// </summary>
	internal sealed class TupleFormatter<TResolver, T1>
		: Formatter<TResolver, Tuple<T1>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1> Convert(Tuple<T1> value, DateTimeKind toZone)
		{
			// A null tuple returns null before any item is read.
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone));
		}
		public override void Modify(Tuple<T1> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Two items: a tuple (a, b) becomes Tuple.Create(Transform(a), Transform(b)), each item
	/// transformed by its own type.
	/// </summary>
	internal sealed class TupleFormatter<TResolver, T1, T2>
		: Formatter<TResolver, Tuple<T1, T2>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2> Convert(Tuple<T1, T2> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone));
		}
		public override void Modify(Tuple<T1, T2> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	internal sealed class TupleFormatter<TResolver, T1, T2, T3>
		: Formatter<TResolver, Tuple<T1, T2, T3>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2, T3> Convert(Tuple<T1, T2, T3> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone),
				Transform(value.Item3, toZone));
		}
		public override void Modify(Tuple<T1, T2, T3> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	internal sealed class TupleFormatter<TResolver, T1, T2, T3, T4>
		: Formatter<TResolver, Tuple<T1, T2, T3, T4>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2, T3, T4> Convert(Tuple<T1, T2, T3, T4> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone),
				Transform(value.Item3, toZone),
				Transform(value.Item4, toZone));
		}
		public override void Modify(Tuple<T1, T2, T3, T4> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	internal sealed class TupleFormatter<TResolver, T1, T2, T3, T4, T5>
		: Formatter<TResolver, Tuple<T1, T2, T3, T4, T5>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2, T3, T4, T5> Convert(Tuple<T1, T2, T3, T4, T5> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone),
				Transform(value.Item3, toZone),
				Transform(value.Item4, toZone),
				Transform(value.Item5, toZone));

		}
		public override void Modify(Tuple<T1, T2, T3, T4, T5> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	internal sealed class TupleFormatter<TResolver, T1, T2, T3, T4, T5, T6>
		: Formatter<TResolver, Tuple<T1, T2, T3, T4, T5, T6>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2, T3, T4, T5, T6> Convert(Tuple<T1, T2, T3, T4, T5, T6> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone),
				Transform(value.Item3, toZone),
				Transform(value.Item4, toZone),
				Transform(value.Item5, toZone),
				Transform(value.Item6, toZone));

		}
		public override void Modify(Tuple<T1, T2, T3, T4, T5, T6> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// The largest arity handled here is seven items; every tuple formatter in this file rejects
	/// Modify, since it returns a rebuilt tuple.
	/// </summary>
	internal sealed class TupleFormatter<TResolver, T1, T2, T3, T4, T5, T6, T7>
		: Formatter<TResolver, Tuple<T1, T2, T3, T4, T5, T6, T7>>
		where TResolver : Resolver
	{
		public override FormatterMode Mode => FormatterMode.Convert;

		public override Tuple<T1, T2, T3, T4, T5, T6, T7> Convert(Tuple<T1, T2, T3, T4, T5, T6, T7> value, DateTimeKind toZone)
		{
			if (value is null)
			{
				return null;
			}
			return Tuple.Create(
				Transform(value.Item1, toZone),
				Transform(value.Item2, toZone),
				Transform(value.Item3, toZone),
				Transform(value.Item4, toZone),
				Transform(value.Item5, toZone),
				Transform(value.Item6, toZone),
				Transform(value.Item7, toZone));

		}
		public override void Modify(Tuple<T1, T2, T3, T4, T5, T6, T7> value, DateTimeKind toZone)
		{
			throw new NotSupportedException();
		}
	}
}
