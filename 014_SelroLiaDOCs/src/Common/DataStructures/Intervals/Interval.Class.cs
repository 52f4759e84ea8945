/*
 * Abstract base for intervals over a point type. It holds the endpoints, their infinity flags,
 * length, shifting, text form and value equality, and leaves the set operations to derived
 * classes. An operations object passed to the constructor supplies comparison, arithmetic, the
 * infinity sentinels and Create, which Shift uses to build its result as the concrete type.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    public abstract class Interval<TPoint, TDelta, TInterval, TIntervalOperations>:IEquatable<Interval<TPoint, TDelta, TInterval, TIntervalOperations>>
        where TInterval:Interval<TPoint, TDelta, TInterval, TIntervalOperations>
        where TIntervalOperations:IIntervalOperations<TPoint, TDelta, TInterval, TIntervalOperations>
    {
		public abstract TInterval Intersection( TInterval other );
		public abstract TInterval Union( TInterval other );

		public abstract IEnumerable<TInterval> Except( TInterval other );
		public abstract bool Contains( TPoint point );
		public abstract bool IsSubSet( TInterval potentialSubset );

        public TIntervalOperations Operations
        {
            get;
        }
        /// <summary>
        /// An infinite endpoint holds the matching sentinel from Operations. The Is...Infinite
        /// flags record this once, so later code does not need to compare again.
        /// </summary>
        public readonly TPoint Start;
        public readonly bool IsStartNegativeInfinite;
        public readonly bool IsStartPositiveInfinite;
        public readonly bool IsStartInfinite;
        public readonly TPoint End;
        public readonly bool IsEndNegativeInfinite;
        public readonly bool IsEndPositiveInfinite;
        public readonly bool IsEndInfinite;
        public readonly bool IncludeStart;
        public readonly bool IncludeEnd;

        /// <summary>
        /// Length of interval from Start to End
        /// </summary>
        public TDelta Length
        {
            get
            {
                return GetLength();
            }
        }

        private TDelta GetLength()
        {
            // Either infinite side makes the length infinite, so the sentinels never reach
            // Subtraction. Otherwise, with integer operations, [2;5] gives Subtraction(5,2), which
            // is 3.
            if (IsEndPositiveInfinite || IsStartNegativeInfinite)
            {
                return Operations.DeltaPosInf;
            }
            return Operations.Subtraction(End, Start);
        }

        public TInterval Shift(TDelta offset)
        {
            // An infinite offset is refused with ArgumentException before any addition happens.
            if (Operations.DeltaNegInf.Equals(offset) || Operations.DeltaPosInf.Equals(offset))
            {
                throw new ArgumentException();
            }

            // Infinite endpoints stay fixed and the inclusion flags are kept. With integer
            // operations, shifting (-∞;4] by 3 gives (-∞;7].
            TPoint shiftedStart = IsStartInfinite ? Start : Operations.Addition(Start, offset);
            TPoint shiftedEnd = IsEndInfinite ? End : Operations.Addition(End, offset);

            return Operations.Create(shiftedStart, shiftedEnd, IncludeStart, IncludeEnd);
        }


        protected Interval(TPoint start, TPoint end, bool includeStart, bool includeEnd, TIntervalOperations operations)
        {
            // The endpoints must be in order. Start equal to end is allowed and gives a degenerate
            // interval whose meaning depends on the inclusion flags.
            if(operations.Compare(start,end)>0)
                throw new ArgumentException();

            // A degenerate interval sitting on either infinity sentinel, such as ∞ to ∞, is
            // rejected.
            if (start.Equals(end) && (start.Equals(operations.PosInf) || start.Equals(operations.NegInf)))
            {
                throw new ArgumentException();
            }

            this.Operations = operations;
            this.Start = start;
            this.End = end;
            this.IncludeStart = includeStart;
            this.IncludeEnd = includeEnd;

            // The flags are derived only after the fields are assigned, because they read Start,
            // End and Operations.
            this.IsStartNegativeInfinite = Operations.Compare(Operations.NegInf, Start)==0;
            this.IsStartPositiveInfinite = Operations.Compare(Operations.PosInf, Start)==0;
            this.IsStartInfinite = this.IsStartNegativeInfinite||this.IsStartPositiveInfinite;

            this.IsEndNegativeInfinite = Operations.Compare(Operations.NegInf,End)==0;
            this.IsEndPositiveInfinite = Operations.Compare(Operations.PosInf,End)==0;
            this.IsEndInfinite =this.IsEndNegativeInfinite||this.IsEndPositiveInfinite;
        }

        public override string ToString()
        {
            // An infinite endpoint always prints with a square bracket, whatever its inclusion
            // flag.
            return (this.IncludeStart || this.IsStartInfinite ? "[" : "(") + GetPointText(this.Start) + ";" + GetPointText(this.End) + (this.IncludeEnd || this.IsEndInfinite ? "]" : ")");
        }

        private string GetPointText(TPoint point)
        {
            if(Operations.Compare(Operations.PosInf, point)==0)
                return "∞";

            if (Operations.Compare(Operations.NegInf, point)==0)
                return "-∞";

            return point.ToString();
        }

        #region Comparisons

	    /// <summary>
	    /// Endpoints are compared through Operations.Compare rather than Equals, and both inclusion
	    /// flags must match. The Operations object itself is not compared.
	    /// </summary>
	    public bool Equals( Interval<TPoint, TDelta, TInterval, TIntervalOperations> other )
	    {
		    if (other == null)
			    return false;

			if (ReferenceEquals( this, other ))
				return true;

			if (Operations.Compare(Start, other.Start)==0 &&
					Operations.Compare(End, other.End)==0 &&
					IncludeStart==other.IncludeStart &&
					IncludeEnd==other.IncludeEnd)
				return true;

		    return false;
	    }

	    public override bool Equals( object obj )
	    {
		    if (ReferenceEquals( null, obj ))
			    return false;
		    if (ReferenceEquals( this, obj ))
			    return true;
		    // Both objects must have the same runtime type, so equal endpoints in two different
		    // derived classes are unequal.
		    return obj.GetType()==GetType() && Equals( (Interval<TPoint, TDelta, TInterval, TIntervalOperations>) obj );
	    }

	    public override int GetHashCode()
	    {
			// Mixes the four fields that equality checks, using multiply-by-397 and XOR.
			return ((((( EqualityComparer<TPoint>.Default.GetHashCode( Start ) * 397 ) ^ EqualityComparer<TPoint>.Default.GetHashCode( End ) ) * 397 ) ^ IncludeStart.GetHashCode()) * 397) ^ IncludeEnd.GetHashCode();
	    }

	    public static bool operator ==( Interval<TPoint, TDelta, TInterval, TIntervalOperations> left, Interval<TPoint, TDelta, TInterval, TIntervalOperations> right )
	    {
		    // The static object.Equals treats two nulls as equal and one null as unequal.
		    // Otherwise it dispatches to the virtual Equals(object), which includes the type
		    // check.
		    return Equals( left, right );
	    }

	    public static bool operator !=( Interval<TPoint, TDelta, TInterval, TIntervalOperations> left, Interval<TPoint, TDelta, TInterval, TIntervalOperations> right )
	    {
		    return !Equals( left, right );
	    }

		#endregion
	}
}
