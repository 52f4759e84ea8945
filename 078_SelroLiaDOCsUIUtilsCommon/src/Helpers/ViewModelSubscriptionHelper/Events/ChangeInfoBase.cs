using System;

using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events
{
	/// <summary>
	/// Base of a change record: its own new id, the change it came from, and the path to the
	/// changed value.
	/// </summary>
	public abstract class ChangeInfoBase
	{
		public readonly Guid ChangeId;
		public readonly ChangeInfoBase SourceEvent;
		public readonly PropertyPath Path;
		// Тип может не совпадать с типом исходного объекта события. Так например он может быть сконвертирован.
		public readonly Type SourceItemType;

		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events.ChangeInfoBase"/>.
		/// </summary>
		public ChangeInfoBase(ChangeInfoBase sourceEvent, PropertyPath path, Type sourceItemType)
		{
			ChangeId = Guid.NewGuid();
			SourceEvent = sourceEvent;
			this.Path = path;
			this.SourceItemType = sourceItemType;
		}
	}
}
