/*
 * Wraps a DSE record used on a technological step, exposing its quantity and a one-to-one link to
 * a DSE typed as a nomenclature object. It follows the operation-level DSE wrapper but is keyed by
 * its own Guids and has no parent-SE link. Reads go through the inherited TryGetObject, and writes
 * go through the ToOne links and are dropped when the link group is missing.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Класс представляет ДСЕ используемый на переходе
    /// </summary>
    public class TechnologicalStepDSE : SpecialReferenceObject<TechnologicalStepDSEReference>
    {
        #region Константы
        private static class StepDSEParameters
        {
            /// <summary>
            /// Количество используемых на переходе
            /// </summary>
            public static readonly Guid Amount = new Guid("76C494B5-97B8-4A80-9249-A9AECAA9D6B9");
            /// <summary>
            /// Линк на ДСЕ
            /// </summary>
            public static readonly Guid LinkToDSE = new Guid("262F30DA-6395-49CC-8284-BD18F234F195");
        }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reference">Классификация</param>
        internal TechnologicalStepDSE(TechnologicalStepDSEReference reference) :
            base(reference)
        { }

        #region Параметры
        /// <summary>
        /// Количество
        /// </summary>
        public DoubleParameter Amount
        {
            // This is a hard cast of the value under the Amount key; a stored value of another
            // parameter type throws InvalidCastException.
            get { return (DoubleParameter)this.ParameterValues[StepDSEParameters.Amount]; }
        }
        #endregion

        #region Ссылки (LINK)

        /// <summary>
        /// Ссылка на ДСЕ
        /// </summary>
        public NomenclatureObject LinkedDSE
        {
            get
            {
                ReferenceObject lnkedObj;
                if (!TryGetObject(StepDSEParameters.LinkToDSE, out lnkedObj))
                {
                    return null;
                }
                else
                {
                    // Null is returned either when the lookup fails or when the linked object is
                    // not a NomenclatureObject.
                    return lnkedObj as NomenclatureObject;
                }
            }
            set
            {
                // This guards against a missing link group, so the assignment does nothing in that
                // case instead of indexing an absent link.
                if (this.Links.ToOne.LinkGroups.Find(StepDSEParameters.LinkToDSE) != null)
                {
                    this.Links.ToOne[StepDSEParameters.LinkToDSE].SetLinkedObject(value);
                }
            }
        }
        #endregion
    }
}
