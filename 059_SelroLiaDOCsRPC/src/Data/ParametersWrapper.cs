/*
 * Twelve generic data-contract classes, one for each arity from one to twelve, each holding typed
 * values in the properties Item1 to ItemN. A caller fills one through the full constructor. A
 * serializer writes the members in the sequence fixed by their DataMember Order. The receiving
 * side reads them back as an untyped object array through IParametersWrapper.GetParameters. Each
 * Order number equals its item index, so the constructor position, the wire position and the array
 * index line up. Instances share no state with each other or across the classes.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Data
{
	/// <summary>
	/// DataContract makes serialization opt-in, so only members marked DataMember go on the wire; a
	/// new property added here stays off the wire unless it is marked too.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1> : IParametersWrapper
	{
		/// <summary>
		/// The empty constructor leaves Item1 at default(T1), which is also what a member left out
		/// of the payload reads back as.
		/// </summary>
		public ParametersWrapper()
		{
		}

		/// <summary>
		/// Stores the argument as given with no null check, so null is an accepted value for a
		/// reference-type T1.
		/// </summary>
		public ParametersWrapper(T1 item1)
		{
			Item1 = item1;
		}

		/// <summary>
		/// EmitDefaultValue = false drops the member from the output when it equals default(T1),
		/// such as null for a string or 0 for an int; the reader then finds it missing and leaves
		/// it at that same default, so the value still comes back unchanged.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		/// <summary>
		/// Builds a new array on each call, so a caller may change the array without touching the
		/// wrapper. Item1 is read through its virtual getter, so a subclass override changes what
		/// is returned.
		/// </summary>
		public object[] GetParameters()
		{
			// Value-type items are boxed here: new ParametersWrapper<int>(7) yields an object[]
			// whose single element is a boxed 7.
			return new object[]
			{
				Item1,
			};
		}		
	}
	
	/// <summary>
	/// Two-item form of the same pattern; Item1 carries Order 1 and Item2 carries Order 2, so
	/// serialized output lists them in constructor order.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		/// <summary>
		/// Assigns in parameter order, so each argument lands in the Item property with the same
		/// index.
		/// </summary>
		public ParametersWrapper(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		/// <summary>
		/// Example: new ParametersWrapper&lt;int, string&gt;(5, null).GetParameters() returns {5,
		/// null}. The null keeps its slot even though the serializer would omit that member, so the
		/// array length is always two.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
			};
		}		
	}
	
	/// <summary>
	/// Three-item form; as with every class here, the length of the array from GetParameters equals
	/// the number of type parameters, whatever the values are.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		/// <summary>
		/// With (1, "a", true) this returns {1, "a", true}; index i holds the property Item(i+1).
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
			};
		}		
	}	
	
	/// <summary>
	/// Four-item form; the DataMember orders 1 to 4 follow the item index, and a member added later
	/// needs an Order that keeps that match.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		/// <summary>
		/// Four elements; an item left unset after the parameterless constructor appears as its
		/// default, such as 0 for an int or null for a class.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
			};
		}		
	}
	
	/// <summary>
	/// Five-item form with the same contract as the smaller arities.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		/// <summary>
		/// Reads the five virtual getters into a new array; two calls return two distinct arrays
		/// with equal contents.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
			};
		}		
	}
	
	/// <summary>
	/// Six-item form; the properties are public and settable, so a wrapper built through the
	/// constructor can still change before GetParameters is called.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		/// <summary>
		/// Six elements, Item1 at index 0 through Item6 at index 5.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
			};
		}		
	}
	
	/// <summary>
	/// Seven-item form; no constraint ties T1 to T7 together, so any mix of value and reference
	/// types is accepted.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		/// <summary>
		/// Seven elements; each call allocates the array plus one box for every value-type item.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
			};
		}		
	}
	
	/// <summary>
	/// Eight-item form; Item8 is a plain property with Order 8, with no nesting of further items.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
			Item8 = item8;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual T8 Item8 { get; set; }

		/// <summary>
		/// Eight elements in Order sequence, so GetParameters()[7] is Item8.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
				Item8,
			};
		}		
	}
	
	/// <summary>
	/// Nine-item form.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
			Item8 = item8;
			Item9 = item9;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual T8 Item8 { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual T9 Item9 { get; set; }

		/// <summary>
		/// Nine elements. With nine int type arguments all set to 0, the serializer writes no
		/// members at all because each value equals its default, yet this still returns nine boxed
		/// zeros.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
				Item8,
				Item9,
			};
		}		
	}
	
	/// <summary>
	/// Ten-item form; Item10 has Order 10, so it follows Item9 even though its name sorts before
	/// Item2 as text.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
			Item8 = item8;
			Item9 = item9;
			Item10 = item10;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual T8 Item8 { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual T9 Item9 { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual T10 Item10 { get; set; }

		/// <summary>
		/// Ten elements, with index 9 holding Item10.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
				Item8,
				Item9,
				Item10,
			};
		}		
	}
	
	/// <summary>
	/// Eleven-item form, continuing the one-to-one match between item index and Order.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
			Item8 = item8;
			Item9 = item9;
			Item10 = item10;
			Item11 = item11;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual T8 Item8 { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual T9 Item9 { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual T10 Item10 { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual T11 Item11 { get; set; }

		/// <summary>
		/// Eleven elements, Item1 at index 0 through Item11 at index 10.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
				Item8,
				Item9,
				Item10,
				Item11,
			};
		}		
	}
	
	/// <summary>
	/// Twelve-item form, the largest arity here; a call with more than twelve parameters has no
	/// matching wrapper in this set.
	/// </summary>
	[DataContract]
	public class ParametersWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> : IParametersWrapper
	{
		public ParametersWrapper()
		{
		}

		public ParametersWrapper(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12)
		{
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
			Item4 = item4;
			Item5 = item5;
			Item6 = item6;
			Item7 = item7;
			Item8 = item8;
			Item9 = item9;
			Item10 = item10;
			Item11 = item11;
			Item12 = item12;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual T1 Item1 { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual T2 Item2 { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual T3 Item3 { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual T4 Item4 { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual T5 Item5 { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual T6 Item6 { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual T7 Item7 { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual T8 Item8 { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual T9 Item9 { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual T10 Item10 { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual T11 Item11 { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual T12 Item12 { get; set; }

		/// <summary>
		/// Twelve elements, holding the property values at the moment of the call, which can differ
		/// from the constructor arguments if a setter ran since.
		/// </summary>
		public object[] GetParameters()
		{
			return new object[]
			{
				Item1,
				Item2,
				Item3,
				Item4,
				Item5,
				Item6,
				Item7,
				Item8,
				Item9,
				Item10,
				Item11,
				Item12,
			};
		}		
	}	
}
