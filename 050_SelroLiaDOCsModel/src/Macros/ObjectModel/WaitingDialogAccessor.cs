using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Класс, предоставляющий макросам доступ к диалогу ожидания.
	/// </summary>
	public class WaitingDialogAccessor : MarshalByRefObject
	{
		private readonly MacroContext _context;

		internal WaitingDialogAccessor(MacroContext context)
		{
			_context = context ?? throw new ArgumentNullException(nameof(context));

			_context.Register(this);
		}

		/// <inheritdoc/>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Методы

		/// <summary>
		/// Отображает диалог ожидания. Без пользовательского интерфейса ничего не делает.
		/// </summary>
		/// <param name="caption">Заголовок.</param>
		/// <param name="canCancel">Может ли пользователь отменить ожидание.</param>
		[Info(Language.EN, "Show", EndsWithSemicolon = true)]
		public void Show(string caption, bool canCancel = false)
		{
			_context.CreateWaitingDialogForAccessor()?.Show(caption, canCancel);
		}

		/// <summary>
		/// Скрывает диалог ожидания.
		/// </summary>
		[Info(Language.EN, "Hide", EndsWithSemicolon = true)]
		public void Hide()
		{
			_context.GetWaitingDialog()?.Hide();
		}

		/// <summary>
		/// Переходит к следующему этапу ожидания.
		/// </summary>
		/// <returns>Отменено ли ожидание пользователем.</returns>
		[Info(Language.EN, "Next step")]
		public bool NextStep()
		{
			return _context.GetWaitingDialog()?.NextStep() ?? false;
		}

		/// <summary>
		/// Переходит к следующему этапу ожидания.
		/// </summary>
		/// <param name="description">Описание этапа ожидания.</param>
		/// <param name="progress">Текущее значение прогресса на этапе.</param>
		/// <returns>Отменено ли ожидание пользователем.</returns>
		[Info(Language.EN, "Next step")]
		public bool NextStep(string description, double? progress = null)
		{
			return _context.GetWaitingDialog()?.NextStep(description, progress) ?? false;
		}

		#endregion

		#region Russian methods

		[Info(Language.RU, "Показать", EndsWithSemicolon = true, Key = "Show")]
		public void Показать(string заголовок, bool можноОтменить = false)
		{
			Show(заголовок, можноОтменить);
		}

		[Info(Language.RU, "Скрыть", EndsWithSemicolon = true, Key = "Hide")]
		public void Скрыть()
		{
			Hide();
		}

		[Info(Language.RU, "Следующий этап", Key = "NextStep")]
		public bool СледующийЭтап()
		{
			return NextStep();
		}

		[Info(Language.RU, "Следующий этап", Key = "NextStep")]
		public bool СледующийЭтап(string описание, double? прогресс = null)
		{
			return NextStep(описание, прогресс);
		}

		#endregion
	}
}
