using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures
{
	/// <summary>
	/// Links between T1 and T2 values, each link knowing its two ends (read by the getters given),
	/// looked up from either end or by the pair of ends.
	/// </summary>
	public class TwoDirectionLinkMap<T1, T2, TLink>
	{
		private readonly Func<TLink, T1> _t1Getter;
		private readonly Func<TLink, T2> _t2Getter;
		private readonly Dictionary<T1, List<TLink>> _byT1 = new Dictionary<T1, List<TLink>>();
		private readonly Dictionary<T2, List<TLink>> _byT2 = new Dictionary<T2, List<TLink>>();

		public TwoDirectionLinkMap(Func<TLink, T1> t1Getter, Func<TLink, T2> t2Getter)
		{
			_t1Getter = t1Getter;
			_t2Getter = t2Getter;
		}

		public void Add(TLink link)
		{
			GetOrAdd(_byT1, _t1Getter(link)).Add(link);
			GetOrAdd(_byT2, _t2Getter(link)).Add(link);
		}

		public void Clear()
		{
			_byT1.Clear();
			_byT2.Clear();
		}

		public IEnumerable<TLink> GetLinksByT1(T1 t1) => _byT1.TryGetValue(t1, out var links) ? links : Enumerable.Empty<TLink>();

		public IEnumerable<TLink> GetLinksByT2(T2 t2) => _byT2.TryGetValue(t2, out var links) ? links : Enumerable.Empty<TLink>();

		/// <summary> The T2 ends of the links of a T1 value. </summary>
		public IEnumerable<T2> GetT2ValuesByT1(T1 t1) => GetLinksByT1(t1).Select(_t2Getter);

		/// <summary> The T1 ends of the links of a T2 value. </summary>
		public IEnumerable<T1> GetT1ValuesByT2(T2 t2) => GetLinksByT2(t2).Select(_t1Getter);

		/// <summary> The first link from t1 to t2; the default (null) when there is none. </summary>
		public TLink GetLink(T1 t1, T2 t2) => GetLinksByT1(t1).FirstOrDefault(x => EqualityComparer<T2>.Default.Equals(_t2Getter(x), t2));

		private static List<TLink> GetOrAdd<TKey>(Dictionary<TKey, List<TLink>> map, TKey key)
		{
			if (!map.TryGetValue(key, out var links))
				map.Add(key, links = new List<TLink>());
			return links;
		}
	}

	/// <summary>
	/// Pairs of (T1, T2) where each value has at most one partner, looked up from either side.
	/// </summary>
	public class TwoDirectionOneToOneMap<T1, T2>
	{
		private readonly Dictionary<T1, T2> _byT1 = new Dictionary<T1, T2>();
		private readonly Dictionary<T2, T1> _byT2 = new Dictionary<T2, T1>();

		public int Count => _byT1.Count;

		/// <summary> Adds the pair; false when either value already has a partner. </summary>
		public bool TryAdd(T1 t1, T2 t2)
		{
			if (_byT1.ContainsKey(t1) || _byT2.ContainsKey(t2))
				return false;
			_byT1.Add(t1, t2);
			_byT2.Add(t2, t1);
			return true;
		}

		public bool TryGetValue(T1 t1, out T2 t2) => _byT1.TryGetValue(t1, out t2);

		public bool TryGetValue(T2 t2, out T1 t1) => _byT2.TryGetValue(t2, out t1);

		/// <summary> Removes the pair of a T1 value; false when it has none. </summary>
		public bool Remove(T1 t1)
		{
			if (!_byT1.TryGetValue(t1, out var t2))
				return false;
			_byT1.Remove(t1);
			_byT2.Remove(t2);
			return true;
		}

		public void Clear()
		{
			_byT1.Clear();
			_byT2.Clear();
		}
	}
}
