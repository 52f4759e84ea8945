using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Utils
{
    /// <summary>
    /// Класс аргументов события, вызываемого при изменении встроенного параметра.
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        /// <param name="parameterInfo">Описание встроенного параметра.</param>
        public ParameterChangedEventArgs(ParameterInfo parameterInfo)
        {
            // The instance is stored as given; a null description is accepted and passed on to
            // handlers unchanged.
            ParameterInfo = parameterInfo;
        }

        /// <summary>
        /// Описание встроенного параметра.
        /// </summary>
        public ParameterInfo ParameterInfo { get; private set; }
    }
}
