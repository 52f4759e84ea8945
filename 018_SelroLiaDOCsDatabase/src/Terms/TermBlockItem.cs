using System;
using System.Text;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Terms
{
	/// <summary>
	/// Элемент блока условий <see cref="TermBlock"/>: условие, список значений или вложенный блок.
	/// </summary>
	public abstract class TermBlockItem : ICloneable, IFixedForClone
	{
		/// <summary>
		/// Блок, в который добавлен элемент.
		/// </summary>
		public TermBlock Parent { get; internal set; }

		/// <summary>
		/// Имя элемента, по которому его находит <see cref="TermBlock.Find"/>.
		/// </summary>
		public string BlockName { get; set; }

		/// <summary>
		/// Условие заведомо ложно (например, пустой список значений).
		/// </summary>
		public virtual bool IsAlwaysFalse => false;

		/// <summary>
		/// Элемент не копируется при клонировании запроса.
		/// </summary>
		public virtual bool FixedForCloning { get; set; }

		/// <summary>
		/// Пишет текст условия в <paramref name="builder"/>; возвращает false, если писать было нечего.
		/// </summary>
		internal abstract bool GetText(DatabaseGateway database, StringBuilder builder);

		public abstract object Clone();
	}
}
