/*
 * Declares macro wrappers for a layout item and a window, each in an English-named and a
 * Russian-named variant tagged with TypeInfo; the Russian attribute's Key equals the English class
 * name. Every constructor is private, so instances come only from CreateInstance, which passes the
 * wrapped object and macro context to the accessor base.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	/// <summary>
	/// Элемент метода отображения
	/// </summary>
	[TypeInfo(Language.EN, "Layout Item")]
	public class LayoutItemObj : LayoutItemAccessor
	{
		private LayoutItemObj(ILayoutItem item, MacroContext context)
			: base(item, context)
		{
		}

		/// <summary>
		/// The only way to build this type; item and context are not checked here and go straight
		/// to the base.
		/// </summary>
		public static LayoutItemObj CreateInstance(ILayoutItem item, MacroContext context)
		{
			return new LayoutItemObj(item, context);
		}
	}

	/// <summary>
	/// Элемент метода отображения
	/// </summary>
	[TypeInfo(Language.RU, "Элемент управления", Key = "LayoutItemObj")]
	public class ЭлементУправления : LayoutItemAccessor
	{
		private ЭлементУправления(ILayoutItem item, MacroContext context)
			: base(item, context)
		{
		}

		/// <summary>
		/// Same as LayoutItemObj's factory, but returns the Russian-named type, so the caller picks
		/// the variant by which CreateInstance it calls.
		/// </summary>
		public static ЭлементУправления CreateInstance(ILayoutItem item, MacroContext context)
		{
			return new ЭлементУправления(item, context);
		}
	}
	
	/// <summary>
	/// Элемент метода отображения объекта на экране
	/// </summary>
	[TypeInfo(Language.EN, "Window")]
	public class WindowObj : WindowAccessor
	{
		private WindowObj(IWindow window, MacroContext context)
			: base(window, context)
		{
		}

		public static WindowObj CreateInstance(IWindow window, MacroContext context)
		{
			return new WindowObj(window, context);
		}
	}

	/// <summary>
	/// Элемент метода отображения объекта на экране
	/// </summary>
	[TypeInfo(Language.RU, Key = "WindowObj")]
	public class Окно : WindowAccessor
	{
		private Окно(IWindow window, MacroContext context)
			: base(window, context)
		{
		}

		/// <summary>
		/// Mirrors WindowObj.CreateInstance for the Russian-named window type.
		/// </summary>
		public static Окно CreateInstance(IWindow window, MacroContext context)
		{
			return new Окно(window, context);
		}
	}
}
