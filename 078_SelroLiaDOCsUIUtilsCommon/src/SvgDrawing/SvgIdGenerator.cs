/*
 * Hands out SVG element ids unique within one generator, suffixing repeats with a counter; Clone
 * copies the set of used ids, so the copy continues independently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.UI.Utils.Common.SvgDrawing
{
	#region Class : SvgIdGenerator

	public class SvgIdGenerator : ICloneable
	{
		#region Fields

		private HashSet<string> _ids = new HashSet<string>();

		#endregion

		#region Constructors

		public SvgIdGenerator()
		{
		}

		private SvgIdGenerator(SvgIdGenerator generator)
		{
			_ids = generator._ids.ToHashSet();
		}

		#endregion

		#region Methods

		public string GetNextId(string id)
		{
			int index = 0;
			string result = id;

			while (_ids.Contains(result))
			{
				// Three calls with "a" give "a", "a#1", "a#2".
				result = $"{id}#{++index}";
			}

			_ids.Add(result);

			return result;
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			return new SvgIdGenerator(this);
		}

		#endregion
	}

	#endregion
}
