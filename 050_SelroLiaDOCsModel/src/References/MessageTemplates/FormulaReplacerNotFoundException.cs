/*
 * A serializable model exception whose message always comes from one string resource.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.MessageTemplates
{
	[Serializable]
	public class FormulaReplacerNotFoundException : ModelException
	{
		/// <summary>
		/// Internal, so only this assembly can create it, and callers cannot supply their own
		/// message.
		/// </summary>
		internal FormulaReplacerNotFoundException()
			: base(Texts.FormulaReplacerNotFoundMessage)
		{
		}

		/// <summary>
		/// Lets serialization rebuild the exception from stored data.
		/// </summary>
		protected FormulaReplacerNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
