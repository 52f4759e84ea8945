using System;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Признак того, что класс объекта наследован от объекта классификатора.
	/// </summary>
    public sealed class IsInheritClassObjectActivity : System.Activities.CodeActivity<object>, IClassObjectActivity
	{
		#region Поля

		/// <summary>
		/// Название.
		/// </summary>
        public static readonly string Name = Texts.IsInheritClassObjectText;

		#endregion

		#region Конструктор

		/// <summary>
		/// Инициализирует экземпляр IsInheritClassObjectActivity.
		/// </summary>
		public IsInheritClassObjectActivity()
		{
			DisplayName = Name;

			Constraints.AddClassObject(this);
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
		/// Выражение.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
        public System.Activities.InArgument<string> ClassObject { get; set; }

		#endregion

		#region Выполнение

		/// <summary>
		/// Проверка и указание метаданных.
		/// </summary>
		/// <param name="metadata">Метаданные.</param>
		protected override void CacheMetadata(System.Activities.CodeActivityMetadata metadata)
		{
			// Unlike ChangeObjectAccessActivity, the final argument here is false.
			metadata.VerifyAccessorVariable(this.Object, DefaultSupportedType.ReferenceObject, null, false);

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Выполнение действия.
		/// </summary>
		/// <param name="context">Контекст выполнения.</param>
		/// <returns>Признак.</returns>
		protected override object Execute(System.Activities.CodeActivityContext context)
		{
			try
			{
				var referenceObject = context.GetReferenceObjectValue(Object);
				var reference = Reference.Get(context);
				var obj = ClassObject.Get(context);

				// When the text is a classifier expression, the raw expression string is passed
				// on; otherwise the classifier object produced by the lookup is used.
				if (context.GetConnection().IsClassObjectExpression(obj, reference, out var classObject))
				{
					// Признак наследования: выражение объекта классификатора.
					return referenceObject.Class.IsInherit(obj);
				}

				// Признак наследования: объект классификатора.
				return referenceObject.Class.IsInherit(classObject);
			}
			catch (Exception exception)
			{
				// Every failure, including a missing object or class, is wrapped so that it is
				// reported as coming from this activity.
				throw new ActivityException(this, exception);
			}
		}

		#endregion
	}
}
