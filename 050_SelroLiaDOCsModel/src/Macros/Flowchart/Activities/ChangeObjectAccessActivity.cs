/*
 * Switches a set of reference objects between inherited access and an explicit access entry for
 * one user, access group and direction. CacheMetadata validates the object expression and, in
 * explicit mode only, the user, group and direction arguments. Execute resolves the objects and
 * drops those whose parameter group has access checking disabled. It then resolves the
 * explicit-mode inputs once and applies them to each remaining object through its access manager,
 * saving each object separately. Any failure is rethrown as an ActivityException that names this
 * activity.
 */
using System;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

using System.Linq;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Изменение прав доступа к объекту.
	/// </summary>
    public sealed class ChangeObjectAccessActivity : System.Activities.CodeActivity, IReferenceActivity
	{
		#region Поля

		/// <summary>
		/// Название.
		/// </summary>
        public static readonly string Name = Texts.ChangeObjectAccessText;

		#endregion

		#region Конструктор

		/// <summary>
		/// Инициализирует экземпляр ChangeObjectAccessActivity.
		/// </summary>
		public ChangeObjectAccessActivity()
		{
			// A new activity starts in inherited mode with copying enabled, so it changes nothing
			// explicit until IsInherit is turned off.
			DisplayName = Name;
			IsInherit = new(true);
			CopyInheritAccess = new(true);
		}

		#endregion

		#region Аргументы

		/// <summary>
		/// Выражение.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public System.Activities.InArgument<string> Object { get; set; }

		/// <summary>
		/// Ссылка на параметр.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
        public System.Activities.InArgument<string> Reference { get; set; }

		/// <summary>
		/// Доступ унаследованный.
		/// </summary>
		[DefaultValue(false)]
        public System.Activities.InArgument<bool> IsInherit { get; set; }

		/// <summary>
		/// Копировать унаследованный доступ.
		/// </summary>
		[DefaultValue(false)]
        public System.Activities.InArgument<bool> CopyInheritAccess { get; set; }

		/// <summary>
		/// Выражение.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public System.Activities.InArgument<string> User { get; set; }

		/// <summary>
		/// Выражение.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
        public System.Activities.InArgument<string> AccessGroup { get; set; }

		/// <summary>
		/// Выражение.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
        public System.Activities.InArgument<string> AccessDirection { get; set; }

		#endregion

		#region Выполнение

		/// <summary>
		/// Проверка и указание метаданных.
		/// </summary>
		/// <param name="metadata">Метаданные.</param>
		protected override void CacheMetadata(System.Activities.CodeActivityMetadata metadata)
		{
			// The object expression is checked in both modes; the user, group and direction are
			// checked only when IsInherit.ToValue() is false, because Execute reads them only in
			// that case.
			metadata.VerifyAccessorVariable(this.Object, DefaultSupportedType.ReferenceObject, null, true);

			if (!IsInherit.ToValue())
			{
				metadata.VerifyAccessorVariable(this.User, Texts.AccessOwnerText, false);
				metadata.VerifyArgument(AccessGroup, Texts.AccessGroup, false);
				metadata.VerifyArgument(AccessDirection, Texts.AccessDirection, false);
			}

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Выполнение действия.
		/// </summary>
		/// <param name="context">Контекст выполнения.</param>
		protected override void Execute(System.Activities.CodeActivityContext context)
		{
			try
			{
				// Objects whose parameter group has CheckAccess set to Disabled are skipped entirely,
				// so an input with only such objects changes nothing.
				var objects = context
					.GetReferenceObjectValues(Object, Reference)
					.Where(obj => obj.Reference.ParameterGroup.CheckAccess != AccessRightsMode.Disabled)
					.ToArray();

				// In inherited mode copyInheritAccess keeps its default of true and user,
				// accessGroup and accessDirection stay unset; they are not needed because
				// manager.Set is skipped in that mode.
				var isInherit = IsInherit.Get(context);

				var copyInheritAccess = true;
				UserReferenceObject user = null;
				AccessGroup accessGroup = null;
				AccessDirection accessDirection = 0;

				if (!isInherit)
				{
					copyInheritAccess = CopyInheritAccess.Get(context);

					user = context.GetReferenceObjectValue(User) as UserReferenceObject;
					if (user == null)
					{
						throw new ArgumentNullException(nameof(user), Messages.UserNotSetError);
					}

					accessGroup = context.FindAccessGroup(AccessGroup);
					// The direction argument is text parsed by name into the AccessDirection enum;
					// a null or unrecognised value fails the parse and stops the whole activity
					// before any object is changed.
					if (!Enum.TryParse(AccessDirection.Get(context), out accessDirection))
					{
						throw new ArgumentNullException(nameof(accessDirection));
					}
				}

				foreach (var referenceObject in objects)
				{
					var manager = AccessManager.GetReferenceObjectAccess(referenceObject);

					// Captured before SetInherit so it reflects the object's access before this
					// change. Old entries are cleared only when the object already had its own
					// access, the new mode is explicit and inherited rights are not copied. For
					// example, own access with IsInherit=false and Copy=false clears first; with
					// Copy=true the old entries stay and the new one is added.
					var clear = manager.IsInherit == false && !isInherit && copyInheritAccess == false;

					manager.SetInherit(isInherit, copyInheritAccess);

					if (clear)
					{
						// Очистим права доступа к объекту.
						manager.Clear(AccessType.Object);
					}

					if (!isInherit)
					{
						// The same user, group and direction resolved above are applied to every
						// object.
						manager.Set(user, accessGroup, accessDirection);
					}

					manager.Save();
				}
			}
			catch (Exception exception)
			{
				// Every error, including the missing-user and bad-direction cases, reaches the
				// workflow wrapped with this activity.
				throw new ActivityException(this, exception);
			}
		}

		#endregion
	}
}
