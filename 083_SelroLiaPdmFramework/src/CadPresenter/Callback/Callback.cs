/*
 * Defines a serializable callback message that pairs an integer id and a command kind with an
 * untyped payload object.
 */
using System;

namespace SelroLia.PdmFramework.CadPresenter.Callback
{
    [Serializable]
    public enum CallbackCommandType
    {
        OpenItem,
        SetSelected,
        SetMeasuredObjects,
    }

    [Serializable]
    public class CallbackCommandData
    {
        public int CallbackId { get; set; }
        public CallbackCommandType Type { get; set; }
        public object Data { get; set; }
    }
}
