/*
 * Stores optional times as whole-second offsets from a base time, with null kept as long.MinValue;
 * repeated offsets share one code in LimitedValuesCountStorage. The base is the first non-null
 * time passed to Add; AddRange and the setter do not set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;

namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
	internal class SelectedStartTimeStorage
	{
	    private DateTime _baseTime;
	    private bool _isBaseSetted = false;
	    private readonly LimitedValuesCountStorage<long> _offsets = new LimitedValuesCountStorage<long>(10);

	    public int Add(DateTime? time)
	    {
	        if (!_isBaseSetted && time.HasValue)
	        {
	            _baseTime = time.Value;
	            _isBaseSetted = true;
	        }

	        return _offsets.Add(ToOffset(time));
	    }

	    public IndexRange AddRange(IEnumerable<DateTime?> items)
	    {
	        return _offsets.AddRange(items.Select(ToOffset));
	    }

	    public DateTime? this[int index]
		{
			get => FromOffset(_offsets[index]);
			set => _offsets[index] = ToOffset(value);
		}

	    private long ToOffset(DateTime? time)
	    {
	        if (!time.HasValue)
	            return long.MinValue;

	        // The cast drops fractional seconds: with a base of 10:00:00, 10:02:30.9 is stored as
	        // 150 and reads back as 10:02:30.
	        return (long)(time.Value - _baseTime).TotalSeconds;
        }

	    private DateTime? FromOffset(long offset)
	    {
	        if (offset == long.MinValue)
	            return null;

	        return _baseTime + TimeSpan.FromSeconds(offset);
	    }
    }
}
