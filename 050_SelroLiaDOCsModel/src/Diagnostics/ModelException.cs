/*
 * Base exception of the model layer. It adds an optional error code, kept through serialization,
 * and builds Message from the base text, the code and any ErrorDetails supplied by derived types.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	[Serializable]
	public class ModelException : Exception
	{
		/// <summary>
		/// Starts empty, so Message adds no code part for constructors that take no code.
		/// </summary>
		private readonly string _code = string.Empty;

		public ModelException()
		{
		}

		public ModelException(string message)
			: base(message)
		{
		}

		public ModelException(string message, string code)
			: this(message, code, null)
		{
		}

		public ModelException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ModelException(string message, string code, Exception innerException)
			: base(message, innerException)
		{
			_code = code;
		}

		protected ModelException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_code = info.GetString("_code");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_code", _code);
		}

		public virtual string Code
		{
			get { return _code; }
		}

		public override string Message
		{
			get
			{
				var message = base.Message;
				var code = string.Empty;

				if (!string.IsNullOrEmpty(Code))
				{
					code = "[" + Strings.Texts.ErrorCode + " " + Code + "].";
				}

				// Example: message "Failed" with code "42" becomes "Failed. [" plus the localized
				// error-code label and " 42].". Text already ending in a period only gets a space
				// before the code.
				if (string.IsNullOrEmpty(message))
				{
					message = code;
				}
				else
				{
					if (message.EndsWith('.'))
					{
						message += " ";
					}
					else
					{
						message += ". ";
					}

					message += code;
				}

				// Details from derived types go on following lines under a localized heading.
				if (!string.IsNullOrEmpty(ErrorDetails))
				{
					message += Environment.NewLine + Strings.Texts.AdditionalInformation + ":" + Environment.NewLine + ErrorDetails;
				}

				return message;
			}
		}

		public virtual string ErrorDetails
		{
			get { return string.Empty; }
		}
	}
}
