/*
 * Event arguments that pair a list of measurements with a list of model object strings.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Аргументы события, происходящего при измерении графических объектов
    /// </summary>
    [Serializable]
    public class ObjectsMeasuredEventArgs : EventArgs
    {
        /// <summary>
        /// Stores both lists as passed, with no null or length checks, so their sizes need not
        /// match.
        /// </summary>
        public ObjectsMeasuredEventArgs(IList<CadMeasure> values, IList<String> modelObjects)
        {
            Values = values;
            ModelObjects = modelObjects;
        }

        public IList<CadMeasure> Values { get; }

        public IList<String> ModelObjects { get; }
    }
}
