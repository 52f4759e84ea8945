/*
 * Holds one parameter Guid together with a flag telling whether it takes part in synchronization;
 * the collection class stores and serializes these pairs.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    /// <summary>
    /// Используемый в синхронизации параметр
    /// </summary>
    public class SynchronizationParameter
    {
        public SynchronizationParameter(Guid parameterId, bool isChecked)
        {
            ParameterId = parameterId;
            IsChecked = isChecked;
        }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public Guid ParameterId { get; private set; }

        /// <summary>
        /// Используется в синхронизации
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Hashing uses only ParameterId, while Equals is not overridden, so equality stays by
        /// reference.
        /// </summary>
        public override int GetHashCode()
        {
            return ParameterId.GetHashCode();
        }

        /// <summary>
        /// Gives the id and the flag joined by an underscore, with the flag written as True or
        /// False.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}_{1}", ParameterId, IsChecked);
        }
    }
}
