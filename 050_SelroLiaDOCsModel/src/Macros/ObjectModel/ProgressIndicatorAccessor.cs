using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Класс, предоставляющий доступ к объекту окна отображения процесса выполнения задачи.
	/// </summary>
	public class ProgressIndicatorAccessor : MarshalByRefObject
	{
		/// <summary>
		/// This stays null until Initialize runs, so any member used before that throws.
		/// </summary>
		private MacroContext _context;

		/// <summary>
		/// This is called by the context after construction instead of by the constructor, which
		/// lets the class be created without a context.
		/// </summary>
		internal void Initialize( MacroContext macroContext )
		{
			_context = macroContext;

			_context.Register( this );
		}

		/// <inheritdoc/>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Свойства

		/// <summary>
		/// Получает или устанавливает текст окна отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.EN )]
		public string Text
		{
			// With no current indicator, reading gives an empty string and writing, hiding or
			// showing does nothing, so macros may call these at any time.
			get { return _context.GetProgressIndicator()?.Text ?? string.Empty; }
			set
			{
				// The indicator is fetched on every call rather than cached, so the accessor
				// always acts on whichever indicator the context holds now.
				var indicator = _context.GetProgressIndicator();

				if ( indicator != null )
					indicator.Text = value;
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Скрывает окно отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.EN, "Hide", EndsWithSemicolon = true )]
		public void Hide()
		{
			_context.GetProgressIndicator()?.Hide();
		}

		/// <summary>
		/// Отображает окно отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.EN, "Show", EndsWithSemicolon = true )]
		public void Show()
		{
			_context.GetProgressIndicator()?.Show();
		}

		#endregion

		#region Russian methods

		/// <summary>
		/// Получает или устанавливает текст окна отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.RU, "Текст", Key = "Text" )]
		public string Текст
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// Скрывает окно отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.RU, "Скрыть", EndsWithSemicolon = true, Key = "Hide" )]
		public void Скрыть()
		{
			Hide();
		}

		/// <summary>
		/// Отображает окно отображения процесса выполнения задачи.
		/// </summary>
		[Info( Language.RU, "Показать", EndsWithSemicolon = true, Key = "Show" )]
		public void Показать()
		{
			Show();
		}

		#endregion
	}
}
