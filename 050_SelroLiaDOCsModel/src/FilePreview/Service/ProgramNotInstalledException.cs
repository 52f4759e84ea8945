/*
 * Exception whose Message has XML escape symbols cleared by StringsXmlHelper, while Description
 * keeps the message text as passed in.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
	[Serializable]
	public class ProgramNotInstalledException : Exception
	{
        public ProgramNotInstalledException()
        {
        }

        public string Description { get; set; }

        public ProgramNotInstalledException(string message)
        : base(Common.StringsXmlHelper.ClearXmlEscapeSymbols(message))
        {
            // Description is left null when the parameterless constructor is used.
            Description = message;
        }
    }
}
