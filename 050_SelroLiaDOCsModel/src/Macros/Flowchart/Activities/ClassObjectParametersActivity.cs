/*
 * Returns the names of the non-system one-to-one parameters of a classifier class. The reference
 * is looked up first, and the class named by ClassObject is then found within it. The result is a
 * List of strings typed as object; any lookup failure is rethrown as an ActivityException.
 */
using System;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;

using System.Linq;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Получение параметров объекта классификатора.
	/// </summary>
    public sealed class ClassObjectParametersActivity : System.Activities.CodeActivity<object>, IReferenceActivity, IClassObjectActivity
	{
		#region Поля

		/// <summary>
		/// Название.
		/// </summary>
        public static readonly string Name = Texts.ClassObjectParametersText;

		#endregion

		#region Конструктор

		/// <summary>
		/// Инициализирует экземпляр ClassObjectParametersActivity.
		/// </summary>
		public ClassObjectParametersActivity()
		{
			DisplayName = Name;

			// Registers the validation constraints shared by reference-based and classifier-object
			// activities.
			Constraints.AddReference(this);
			Constraints.AddClassObject(this);
		}

		#endregion

		#region Аргументы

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
		/// Выполнение действия.
		/// </summary>
		/// <param name="context">Контекст выполнения.</param>
		/// <returns>Параметры.</returns>
		protected override object Execute(System.Activities.CodeActivityContext context)
		{
			try
			{
				var reference = context.FindReference(Reference);

				// FindClass is given the reference resolved above, so the class is looked up in
				// that reference. Parameters flagged IsSystem are excluded, and the rest keep
				// their order. A class with only system parameters yields an empty list.
				var parameters = context
					.FindClass(ClassObject, reference)
					.OneToOneParameters
					.Where(p => !p.IsSystem)
					.Select(p => p.Name)
					.ToList();

				return parameters;
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}

		#endregion
	}
}
