using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Utils
{
	/// <summary>
	/// Представляет класс для взаимодействия с прикрепленными к <see cref="DesktopObject"/> ресурсами в PDM-системе.
	/// </summary>
	public static class DesktopObjectResources
	{
		/// <summary>
		/// Получает иконку, соответствующую свойству <see cref="DesktopObject.LockState"/>.
		/// </summary>
		/// <param name="lockState">Состояние блокировки</param>
		/// <returns><see cref="IconImage"/> - иконка, соответствующая переданному состоянию блокировки</returns>
		public static IconImage GetLockStateIcon(ReferenceObjectLockState lockState)
		{
			// Each named state maps to one small icon resource; an unlisted enum value throws
			// rather than falling back to no icon.
			switch (lockState)
			{
				case ReferenceObjectLockState.LockedByCurrentUser:
					return IconImage.Get("LockCheck_small");

				case ReferenceObjectLockState.CheckedOutForEdit:
					return IconImage.Get("SymbolOkBlue_small");

				case ReferenceObjectLockState.LockedByOtherUser:
					return IconImage.Get("Lock_small");

				case ReferenceObjectLockState.CheckedOutForDelete:
					return IconImage.Get("SymbolCancel_small");

				case ReferenceObjectLockState.CheckedOutForAdd:
					return IconImage.Get("SymbolAdd_small");

				// A lock state of None means the object is in storage, so no icon is shown and
				// callers must accept null.
				case ReferenceObjectLockState.None:
					return null;

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Получает описание, соответствующее свойству <see cref="DesktopObject.LockState"/>.
		/// </summary>
		/// <param name="lockState">Состояние блокировки</param>
		/// <returns><see cref="String"/> - Описание, соответствующее переданному состоянию блокировки</returns>
		public static string GetLockStateDescription(ReferenceObjectLockState lockState)
		{
			// The cases mirror GetLockStateIcon one for one; a new lock state needs an entry in
			// both switches.
			switch (lockState)
			{
				case ReferenceObjectLockState.LockedByCurrentUser:
					return Texts.StateLockedByCurrentUser;

				case ReferenceObjectLockState.CheckedOutForEdit:
					return Texts.StateCheckedOutForEdit;

				case ReferenceObjectLockState.LockedByOtherUser:
					return Texts.StateLockedByOtherUser;

				case ReferenceObjectLockState.CheckedOutForDelete:
					return Texts.StateCheckedOutForDelete;

				case ReferenceObjectLockState.CheckedOutForAdd:
					return Texts.StateCheckedOutForAdd;

				// None is described as being in storage, unlike the icon method, which returns
				// null for it.
				case ReferenceObjectLockState.None:
					return Texts.StateInStorage;

				default:
					throw new NotSupportedException();
			}
		}
	}
}
