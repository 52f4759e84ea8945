/*
 * Implements ICommonLogger by passing each message to MainForm.Output, so shared code can write
 * into the setup window. UniqueGuid returns one fixed Guid, the same for every instance.
 */
using System;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.ServerSetup
{
    internal sealed class GuiCommonLogger : ICommonLogger
    {
        public GuiCommonLogger(MainForm mainForm)
        {
            _mainForm = mainForm;
        }

        private static readonly Guid _uniqueGuid = new Guid("04DA64D3-76A2-442F-BEE6-2BDBD754D066");
        public Guid UniqueGuid
        {
            get { return _uniqueGuid; }
        }

        public void WriteMessage(string message)
        {
            _mainForm.Output(message);
        }

        public readonly MainForm _mainForm;
    }
}
