/*
 * Evaluates a chain of path elements against a root value, such as a server connection, macro
 * context or activity context, and parses or serializes that chain as text. Each public
 * GetObjectValue overload wraps its argument as the root and obtains a MacroContext, and the
 * private walker passes the root through each element in turn. GetValue then unwraps the result to
 * plain objects, and GetAccessorValue wraps reference objects in accessors. Parse turns bracketed
 * text into elements using factories kept in a static registry, which the static constructor
 * fills.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public class StructurePath : IList<PathElement>
	{
		/// <summary>
		/// Holds the elements in evaluation order; the last one decides the result type and whether
		/// a value can be returned.
		/// </summary>
		private readonly List<PathElement> _items = new List<PathElement>();

		/// <summary>
		/// Registers the seven built-in element kinds so that Parse can resolve their keys.
		/// </summary>
		static StructurePath()
		{
			RegisterType(VariablePathElement.ContextVariablePathType);
			RegisterType(VariablePathElement.VariablePathType);
			RegisterType(ReferencePathElement.PathType);
			RegisterType(ObjectPathElement.PathType);
			RegisterType(LinkGroupPathElement.PathType);
			RegisterType(LinkedObjectPathElement.PathType);
			RegisterType(NomenclatureObjectPathElement.PathType);
		}

		public StructurePath()
		{
		}

		public PathElement CurrentElement => _items.LastOrDefault();

		/// <summary>
		/// A list anywhere in the chain makes a reference result plural. For example, with elements
		/// typed ReferenceObject, ReferenceObjectList, ReferenceObject, the list flag is set and
		/// the last element maps to ReferenceObjectList. A last element of any non-reference type
		/// gives Custom.
		/// </summary>
		public DefaultSupportedType ResultDefaultType
		{
			get
			{
				if (!Validate())
				{
					return DefaultSupportedType.None;
				}

				bool list = false;
				foreach (PathElement element in _items)
				{
					if (element.DefaultType == DefaultSupportedType.ReferenceObjectList)
					{
						list = true;
						break;
					}
				}

				switch (CurrentElement.DefaultType)
				{
					case DefaultSupportedType.ReferenceObject:
					case DefaultSupportedType.ReferenceObjectList:
						return !list ? DefaultSupportedType.ReferenceObject : DefaultSupportedType.ReferenceObjectList;

					default:
						return DefaultSupportedType.Custom;
				}
			}
		}

		/// <summary>
		/// A plural result reports the shared list type rather than the last element's own Type.
		/// </summary>
		public Type ResultType
		{
			get
			{
				if (!Validate())
				{
					return null;
				}
				else if (ResultDefaultType == DefaultSupportedType.ReferenceObjectList)
				{
					return AccessorTypes.DefaultReferenceObjectListType;
				}

				return CurrentElement.Type;
			}
		}

		/// <summary>
		/// True only for a path of exactly one variable element whose variable is flagged as
		/// context.
		/// </summary>
		public bool IsContextVariable
		{
			get
			{
				if (Count != 1)
				{
					return false;
				}

				VariablePathElement element = this.First() as VariablePathElement;
				return element != null && element.VariableInfo.IsContext;
			}
		}

		public bool IsVariable => this.FirstOrDefault() is VariablePathElement;

		public bool IsReference => this.FirstOrDefault() is ReferencePathElement;

		public bool IsCorrect => !IsEmpty && CurrentElement.CanReturnValue;

		public bool IsEmpty => _items.Count == 0;

		/// <summary>
		/// Joins the display names, for example "[A].[B]"; Serialize uses the same format with Path
		/// instead.
		/// </summary>
		public override string ToString()
		{
			return string.Join(".", _items.Select(p => $"[{p.DisplayName}]"));
		}

		/// <summary>
		/// The only validity rule is that the path is non-empty.
		/// </summary>
		public bool Validate()
		{
			return _items.Count > 0;
		}

		public ObjectValue GetObjectValue(ServerConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			ObjectValue<ServerConnection> rootValue = new ObjectValue<ServerConnection>(connection);
			MacroContext macroContext = new MacroContext(connection);

			return GetObjectValue(rootValue, macroContext);
		}

		public object GetValue(ServerConnection connection)
		{
			return GetUnwrapValue(GetObjectValue(connection));
		}

		/// <summary>
		/// Creates a second MacroContext from the same connection for wrapping accessors, separate
		/// from the one used during evaluation.
		/// </summary>
		public object GetAccessorValue(ServerConnection connection)
		{
			object value = GetValue(connection);
			MacroContext macroContext = new MacroContext(connection);

			return GetAccessorValue(value, macroContext);
		}

		public ObjectValue GetObjectValue(MacroContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			ObjectValue<MacroContext> rootValue = new ObjectValue<MacroContext>(context);
			return GetObjectValue(rootValue, context);
		}

		public object GetValue(MacroContext context)
		{
			return GetUnwrapValue(GetObjectValue(context));
		}

		public object GetAccessorValue(MacroContext context)
		{
			return GetAccessorValue(GetValue(context), context);
		}

		public ObjectValue GetObjectValue(ActivityContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			ObjectValue<ActivityContext> rootValue = new ObjectValue<ActivityContext>(context);
			MacroContext macroContext = context.GetMacroContext();

			return GetObjectValue(rootValue, macroContext);
		}

		public object GetValue(ActivityContext context)
		{
			return GetUnwrapValue(GetObjectValue(context));
		}

		public object GetAccessorValue(ActivityContext context)
		{
			object value = GetValue(context);
			MacroContext macroContext = context.GetMacroContext();

			return GetAccessorValue(value, macroContext);
		}

		/// <summary>
		/// Exposes the live list, so callers can change the path around the blocked IList mutators.
		/// </summary>
		internal List<PathElement> GetItemsInternal()
		{
			return _items;
		}

		/// <summary>
		/// The checks on the root happen after Validate, so an empty path returns Null even when
		/// the root or context is null.
		/// </summary>
		private ObjectValue GetObjectValue(ObjectValue rootValue, MacroContext macroContext)
		{
			if (!Validate())
			{
				return ObjectValue.Null;
			}

			if (rootValue == null)
			{
				throw new ArgumentNullException(nameof(rootValue));
			}

			if (macroContext == null)
			{
				throw new ArgumentNullException(nameof(macroContext));
			}

			ObjectValue value = rootValue;
			// A null root, or an empty collection root, stops the walk before any element runs.
			if (value == null || value == ObjectValue.Null)
			{
				return ObjectValue.Null;
			}
			else if (value.IsCollection && ((ObjectValueCollection)value).Count == 0)
			{
				return value;
			}

			try
			{
				foreach (PathElement element in _items)
				{
					// Each element runs once per collection item. Non-null results are flattened
					// into one list, so a collection result adds its items and a single value adds
					// itself. For example, two items that yield 3 and 0 items produce a collection
					// of 3.
					if (value.IsCollection)
					{
						ObjectValueCollection collection = (ObjectValueCollection)value;
						List<ObjectValue> newList = new List<ObjectValue>();

						foreach (ObjectValue current in collection)
						{
							StructurePathContext pathContext = new StructurePathContext(this, macroContext, current);
							ObjectValue newValue = element.GetValue(pathContext);

							if (newValue != null && newValue != ObjectValue.Null)
							{
								if (newValue.IsCollection)
								{
									newList.AddRange(newValue as ObjectValueCollection);
								}
								else
								{
									newList.Add(newValue);
								}
							}
						}

						value = new ListObjectValueCollection(newList);
					}
					else
					{
						StructurePathContext pathContext = new StructurePathContext(this, macroContext, value);
						value = element.GetValue(pathContext);
					}

					// The walk stops early on Null or an empty collection, so later elements never
					// see them.
					if (value == null || value == ObjectValue.Null)
					{
						return ObjectValue.Null;
					}
					else if (value.IsCollection && ((ObjectValueCollection)value).Count == 0)
					{
						return value;
					}
				}

				return value;
			}
			catch
			{
				return ObjectValue.Null;
			}
		}

		/// <summary>
		/// Passing null throws here, because the overloads always return an ObjectValue instance.
		/// An empty collection satisfies All and so becomes an empty array.
		/// </summary>
		private static object GetUnwrapValue(ObjectValue objectValue)
		{
			if (objectValue.IsObject)
			{
				return ((ReferenceObjectValue)objectValue).Object;
			}
			else if (objectValue.IsCollection)
			{
				// A collection is unwrapped to an array only when every item is a reference
				// object. Mixed collections fall through to Value.
				if (((ObjectValueCollection)objectValue).All((ObjectValue ov) => ov.IsObject))
				{
					return ((ObjectValueCollection)objectValue).Select((ObjectValue ov) => ((ReferenceObjectValue)ov).Object).ToArray();
				}
			}

			return objectValue.Value;
		}

		/// <summary>
		/// A single reference object becomes one accessor and a sequence becomes a set of accessors
		/// through the context. Any other value passes through unchanged.
		/// </summary>
		private static object GetAccessorValue(object value, MacroContext macroContext)
		{
			if (value is ReferenceObject ro)
			{
				return AccessorCreator.CreateObject(ro, macroContext);
			}
			else if (value is IEnumerable<ReferenceObject> ros)
			{
				return macroContext.CreateObjects(ros);
			}

			return value;
		}

		public string Serialize()
		{
			return string.Join(".", _items.Select(p => $"[{p.Path}]"));
		}

		/// <summary>
		/// A lone variable element is written as its bare variable name. Any other non-empty path
		/// is written as "Path." followed by the serialized elements.
		/// </summary>
		public string ToVariableString()
		{
			int count = Count;
			if (count == 0)
			{
				return null;
			}
			else if (count == 1)
			{
				if (this.First() is VariablePathElement element && element.VariableInfo != null)
				{
					return element.VariableInfo.VariableName;
				}
			}

			return "Path." + Serialize();
		}

		#region Путь

		/// <summary>
		/// Maps an element key, the first space-separated token inside brackets, to the factory
		/// that builds that element from all the tokens.
		/// </summary>
		private static readonly Dictionary<string, Func<string[], PathElement>> _registerPathTypes = new Dictionary<string, Func<string[], PathElement>>();

		public static bool TryParse(string value, out StructurePath path)
		{
			path = Parse(value);
			return path != null;
		}

		/// <summary>
		/// Scans the text with a bracket depth counter. Nested brackets and dots inside brackets
		/// stay part of the element text. Outside brackets, a second '[' or ']' right after a
		/// closed element, or a '.' that does not follow a closed element, makes the result null.
		/// For example, "[Var x].[Obj [a.b]]" yields the elements "Var x" and "Obj [a.b]".
		/// </summary>
		public static StructurePath Parse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return null;
			}

			int bracket = 0;
			bool afterBracket = false;
			StringBuilder buffer = new StringBuilder(value.Length);
			List<string> elements = new List<string>();

			foreach (var ch in value)
			{
				switch (ch)
				{
					case '[':
						if (bracket > 0)
						{
							buffer.Append(ch);
							bracket++;
						}
						else
						{
							// Two elements must be separated by a dot, so "[A][B]" is rejected.
							if (afterBracket)
							{
								return null;
							}

							buffer.Clear();
							bracket++;
						}

						break;

					case ']':
						if (bracket > 1)
						{
							buffer.Append(ch);
							bracket--;
						}
						else
						{
							if (bracket == 0 || afterBracket)
							{
								return null;
							}

							elements.Add(buffer.ToString());
							bracket--;
							afterBracket = true;
						}

						break;

					case '.':
						if (bracket > 0)
						{
							buffer.Append(ch);
						}
						else
						{
							if (afterBracket)
							{
								afterBracket = false;
							}
							else
							{
								return null;
							}
						}

						break;

					default:
						buffer.Append(ch);
						break;
				}
			}

			var path = new StructurePath();

			var split = new[] { ' ' };
			// An unknown key, a factory that returns null, or a failing add rejects the whole text
			// rather than skipping that element.
			foreach (string elem in elements)
			{
				string[] str = elem.Split(split);
				if (!_registerPathTypes.TryGetValue(str[0], out var parse))
				{
					return null;
				}

				PathElement pathElement = parse(str);
				if (pathElement == null)
				{
					return null;
				}

				try
				{
					path.Add(pathElement);
				}
				catch
				{
					return null;
				}
			}

			return path;
		}

		/// <summary>
		/// Only the first registration of a key is kept; later duplicates are silently ignored.
		/// </summary>
		public static void RegisterType(RegisterPathType pathType)
		{
			if (pathType == null)
			{
				throw new ArgumentNullException(nameof(pathType));
			}

			if (_registerPathTypes.ContainsKey(pathType.Key))
			{
				return;
			}

			_registerPathTypes.Add(pathType.Key, pathType.ParseFunc);
		}

		#endregion

		#region IList

		public int IndexOf(PathElement item)
		{
			return _items.IndexOf(item);
		}

		/// <summary>
		/// Only appending through the internal list is supported; inserting, removing or replacing
		/// elements through IList throws.
		/// </summary>
		void IList<PathElement>.Insert(int index, PathElement item)
		{
			throw new NotSupportedException();
		}

		void IList<PathElement>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public PathElement this[int index]
		{
			get
			{
				return _items[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		void ICollection<PathElement>.Add(PathElement item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes every element except the first, so a non-empty path keeps its root element.
		/// </summary>
		public void Clear()
		{
			if (_items.Count > 1)
			{
				_items.RemoveRange(1, _items.Count - 1);
			}
		}

		public bool Contains(PathElement item)
		{
			return _items.Contains(item);
		}

		public void CopyTo(PathElement[] array, int arrayIndex)
		{
			_items.CopyTo(array, arrayIndex);
		}

		public int Count => _items.Count;

		bool ICollection<PathElement>.IsReadOnly => false;

		bool ICollection<PathElement>.Remove(PathElement item)
		{
			throw new NotSupportedException();
		}

		public IEnumerator<PathElement> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
