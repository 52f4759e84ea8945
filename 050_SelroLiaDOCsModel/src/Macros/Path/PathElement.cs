/*
 * Abstract base for the steps of a macro structure path. Each subclass supplies Serialize and
 * IsEqual, and usually GetValue. The serialized Path and the DisplayName are built lazily from
 * these and then cached, and ToString shows the display name. Subclasses add "DisplayName:"
 * followed by their name, which GetDisplayNameFromParts reads back.
 */
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;

using System;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public abstract class PathElement
	{
		protected const string DisplayNameKey = "DisplayName:";

		string _path;
		string _displayName;

		protected PathElement() { }

		protected abstract string Serialize();

		/// <summary>
		/// Both values are computed on first read and cached, so Name must be set before either one
		/// is read.
		/// </summary>
		public string Path => _path ?? (_path = Serialize());
		public string DisplayName => _displayName ?? (_displayName = GetDisplayName());
		protected string Name { get; set; }
		internal virtual bool IsRoot => false;
		internal virtual bool CanReturnValue => true;

		public virtual DefaultSupportedType DefaultType => DefaultSupportedType.Custom;
		public virtual System.Type Type => AccessorManager.GetDefaultTypeClass(DefaultType);
		public PathElement Parent { get; internal set; }

		protected virtual string GetDisplayName()
		{
			return Serialize();
		}

		public static string GetDisplayNameFromParts(string[] parts)
		{
			// Everything after the first "DisplayName:" token is joined with single spaces, so
			// ["Object:", "<guid>", "DisplayName:", "Part", "1"] gives "Part 1"; without that
			// token the result is null.
			int index = parts.ToList().IndexOf(DisplayNameKey);
			if (index != -1)
				return string.Join(" ", parts.Skip(index + 1));

			return null;
		}

		/// <summary>
		/// Вычисляет значение пути <paramref name="context"/>
		/// </summary>
		/// <param name="context">Контекст вычисления</param>
		public virtual ObjectValue GetValue(StructurePathContext context)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Исходя из типа объекто пути определяет необходимость замены связи существующего объекта данного типа
		/// </summary>
		/// <param name="parent">Объект-родитель</param>
		public virtual bool NeedReplaceParentOnAdd(PathElement parent)
		{
			return false;
		}

		public abstract bool IsEqual(PathElement pathElement);

		public static bool IsEqual(PathElement pathElement1, PathElement pathElement2)
		{
			// A null first element defers to the second; the overrides shown return false for null
			// because their type test fails.
			if (pathElement1 == null && pathElement2 == null)
				return true;

			if (pathElement1 == null)
				return pathElement2.IsEqual(pathElement1);

			return pathElement1.IsEqual(pathElement2);
		}

		public override bool Equals(object obj)
		{
			return IsEqual(obj as PathElement);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName;
		}

	}
}
