/*
 * Defines a serializable command message made of one of five command kinds and an untyped Data
 * payload, with no id field.
 */
using System;
using SelroLia.PdmFramework.CadPresenter.Events;

namespace SelroLia.PdmFramework.CadPresenter.Command
{
    [Serializable]
    public enum CommandType
    {
        NotifySelectionChanged,
        StateControlChanged,
        SetDocsCallback,
        AssemblyTreeChanged,
        RunHyperlink,
    }

    [Serializable]
    public class CommandData
    {
        public CommandType Type { get; set; }
        public object Data { get; set; }
    }
}
