/*
 * Describes a type as an immutable tree of nodes (plain types, named generic parameters, generic
 * or value-tuple composites, and arrays) and renders it as source-like text. Each Set method
 * returns a modified copy. This lets SetTupleElementNamesRecursive rebuild the tree while looking
 * nodes up in a dictionary keyed by node equality. Equality and hashing use kind, type, generic
 * name and the subtype array, and leave the tuple flag and names out.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;

#endregion

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
	internal class TypeTemplateInfo : IEquatable<TypeTemplateInfo>
	{
		public enum TypeKind
		{
			Simple,
			GenericArgument,
			Composite,
			Array,
		}

		public readonly TypeKind Kind;

		public readonly Type Type;

		public readonly string GenericName;

		public readonly TypeTemplateInfo[] CompositeSubtypes;

		public readonly bool IsValueTuple;

		public readonly string[] TupleElementNames;

		public TypeTemplateInfo(TypeKind kind, Type type, string genericName, TypeTemplateInfo[] compositeSubtypes, bool isValueTuple, string[] tupleElementNames)
		{
			this.Kind = kind;
			this.Type = type;
			this.GenericName = genericName;
			// Null becomes the shared empty array instance, so leaves built with null subtypes
			// hold the same array and compare equal on that field.
			this.CompositeSubtypes = compositeSubtypes ?? Array.Empty<TypeTemplateInfo>();
			this.IsValueTuple = isValueTuple;
			this.TupleElementNames = tupleElementNames;
		}

		#region IEquatable<TypeTemplateInfo> Members

		public bool Equals(TypeTemplateInfo other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// The subtype arrays go through object.Equals, which for arrays matches only the same
			// instance. Copies made by the Set methods keep that instance, so they still match the
			// node they came from.
			return Kind == other.Kind && Type == other.Type && string.Equals(GenericName, other.GenericName) && Equals(CompositeSubtypes, other.CompositeSubtypes);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((TypeTemplateInfo)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply-by-397 and xor chain wrap on overflow instead of
				// throwing.
				int hashCode = (int)Kind;
				hashCode = (hashCode * 397) ^ (Type != null ? Type.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (GenericName != null ? GenericName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (CompositeSubtypes != null ? CompositeSubtypes.GetHashCode() : 0);
				return hashCode;
			}
		}

		#endregion

		#region Operators

		public static bool operator ==(TypeTemplateInfo left, TypeTemplateInfo right)
		{
			// The static object.Equals handles null on either side before calling the virtual
			// Equals.
			return Equals(left, right);
		}

		public static bool operator !=(TypeTemplateInfo left, TypeTemplateInfo right)
		{
			return !Equals(left, right);
		}

		#endregion

		public TypeTemplateInfo SetKind(TypeKind kind)
		{
			return new TypeTemplateInfo(kind, Type, GenericName, CompositeSubtypes, IsValueTuple, TupleElementNames);
		}

		public TypeTemplateInfo SetSubTypes(TypeTemplateInfo[] subTypes)
		{
			return new TypeTemplateInfo(Kind, Type, GenericName, subTypes, IsValueTuple, TupleElementNames);
		}

		public TypeTemplateInfo SetIsValueTuple(bool isValueTuple)
		{
			return new TypeTemplateInfo(Kind, Type, GenericName, CompositeSubtypes, isValueTuple, TupleElementNames);
		}

		public TypeTemplateInfo SetTupleElementNames(string[] elementNames)
		{
			return new TypeTemplateInfo(Kind, Type, GenericName, CompositeSubtypes, IsValueTuple, elementNames);
		}

		public TypeTemplateInfo SetTupleElementNamesRecursive(Dictionary<TypeTemplateInfo, string[]> nameDict)
		{
			TypeTemplateInfo result = this;

			// Names are looked up on the node as it is before its subtypes are replaced, so the
			// key still matches the node as it was built.
			if (nameDict.TryGetValue(this, out string[] tupleElementNames))
				result = result.SetTupleElementNames(tupleElementNames);

			if ((CompositeSubtypes?.Length ?? 0) > 0)
				result = result.SetSubTypes(CompositeSubtypes.Select(x => x.SetTupleElementNamesRecursive(nameDict)).ToArray());

			return result;
		}

		public string GetDebug()
		{
			// Renders the subtree through the helper, using CompositeSubtypes as children and
			// ToString as each node's label.
			return TreeToTextConversionHelper<TypeTemplateInfo>.TreeToText(this, x => x.CompositeSubtypes ?? Array.Empty<TypeTemplateInfo>(), x => x.ToString(), true);
		}

		public override string ToString()
		{
			switch (Kind)
			{
				case TypeKind.Simple:
					return TypeNameHelper.GetTextForType(Type);

				case TypeKind.GenericArgument:
					return GenericName;

				case TypeKind.Composite:
					if (IsValueTuple)
					{
						if (TupleElementNames != null)
							return "(" + CompositeSubtypes.Select((x, i) => $"{x} {TupleElementNames[i]}").Join(",") + ")";

						return "(" + CompositeSubtypes.Select((x, i) => $"{x}").Join(",") + ")";
					}

					return TypeNameHelper.GetTextForType(Type) + "<" + CompositeSubtypes.Select(x => x.ToString()).Join(",") + ">";

				case TypeKind.Array:
					// An array node keeps its element type as its only subtype.
					return CompositeSubtypes[0] + "[]";

				default:
					// Any value outside the four kinds throws.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
