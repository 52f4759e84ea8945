/*
 * Exception raised from macro code that carries flags telling callers whether to show it to the
 * user, whether it silently stops processing, and whether the action was cancelled, plus the
 * failing macro's name. The chosen constructor decides which flags are set and which resource
 * message is used. The serialization pair writes and reads the extra fields under fixed keys.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace SelroLia.DOCs.Model.Macros
{
	[Serializable]
	public class MacroException : Exception
	{
		/// <summary>
		/// Нужно ли показывать такую ошибку пользователю?
		/// </summary>
		public bool ShowMessage { get; set; } = true;

		internal bool Hidden { get; private set; }

		/// <summary>
		/// Отменено ли действие?
		/// </summary>
		public bool Cancel { get; protected set; }

		/// <summary>
		/// Имя макроса, в котором возникла ошибка.
		/// </summary>
		internal string MacroName { get; set; }

		public override string Message
		{
			get
			{
				// Only the plain canceled-by-macro text gets the macro name substituted in. Any
				// other message, or a missing name, is returned as is, so custom messages are
				// never altered.
				if (!String.Equals(base.Message, SelroLia.DOCs.Resources.Strings.Messages.ActionCanceledByMacro)
					|| String.IsNullOrEmpty(this.MacroName))
				{
					return base.Message;
				}

				return String.Format(SelroLia.DOCs.Resources.Strings.Messages.ActionCanceledByNamedMacro, this.MacroName);
			}
		}

		public MacroException(string message, Exception innerException = null) : base(message, innerException)
		{
			this.Cancel = false;
		}

		public MacroException(string message, Exception innerException, bool cancel) : base(message, innerException)
		{
			this.Cancel = cancel;
		}

		/// <summary>
		/// This is the only constructor that sets Hidden itself. Cancel stays false.
		/// </summary>
		public MacroException() : base(SelroLia.DOCs.Resources.Strings.Messages.StopMacroProcessing)
		{
			this.Hidden = true;
		}

		public MacroException(bool cancel) : base(SelroLia.DOCs.Resources.Strings.Messages.ActionCanceledByMacro)
		{
			this.Cancel = cancel;
		}

		[Obsolete("Internal use")]
		public MacroException(MacroException source) : base(source.Message, source)
		{
			this.Hidden = source.Hidden;
			this.Cancel = source.Cancel;
		}

		protected MacroException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.Hidden = info.GetBoolean("Hidden");
			this.Cancel = info.GetBoolean("Cancel");
			this.ShowMessage = info.GetBoolean("ShowMessage");
			this.MacroName = info.GetString("MacroName");
		}

		/// <summary>
		/// These keys must match the ones the serialization constructor reads back.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Hidden", this.Hidden);
			info.AddValue("Cancel", this.Cancel);
			info.AddValue("ShowMessage", this.ShowMessage);
			info.AddValue("MacroName", this.MacroName);
		}
	}
}
