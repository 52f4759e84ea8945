/*
 * Wraps one DSE record attached to a technological operation, exposing its quantity parameter and
 * two one-to-one links, one to a DSE and one to a parent SE, both typed as nomenclature objects.
 * Values are read by fixed Guid keys held in a nested static class, so those Guids must match the
 * parameter and link identifiers the underlying object carries. Link getters go through the
 * inherited TryGetObject lookup, while setters write through the ToOne link collection and do
 * nothing when the link group is absent. The constructor is internal, so instances come from the
 * owning reference.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Класс представляет ДСЕ используемый на тех. операции
    /// </summary>
    public class TechnologicalOperationDSE : SpecialReferenceObject<TechnologicalOperationDSEReference>
    {
        #region Константы
        /// <summary>
        /// Guid keys for this object's parameter and links; they differ from the keys
        /// TechnologicalStepDSE uses for its step-level equivalent, so the two wrappers cannot
        /// share them.
        /// </summary>
        private static class OperDSEParameters
        {
            /// <summary>
            /// Количество используемых на технологической операции
            /// </summary>
            public static readonly Guid Amount = new Guid("C1261DD4-16C1-4B92-A05C-AF75640CFC3D");
            /// <summary>
            /// Линк на ДСЕ
            /// </summary>
            public static readonly Guid LinkToDSE = new Guid("03D7AB3E-4A0A-4858-ADC6-4A79F7EA701C");
            /// <summary>
            /// Линк на родительскую СЕ
            /// </summary>
            public static readonly Guid LinkToParentSE = new Guid("0C567801-09D1-4D24-ABA1-4D3626D49B0F");
        }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reference">Классификация</param>
        internal TechnologicalOperationDSE(TechnologicalOperationDSEReference reference) :
            base(reference)
        { }

        #region Параметры
        /// <summary>
        /// Количество
        /// </summary>
        public DoubleParameter Amount
        {
            // This is a hard cast: if the value stored under this key is not a DoubleParameter,
            // the getter throws InvalidCastException instead of returning null.
            get { return (DoubleParameter)this.ParameterValues[OperDSEParameters.Amount]; }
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
                if (!TryGetObject(OperDSEParameters.LinkToDSE, out lnkedObj))
                {
                    return null;
                }
                else
                {
                    // Null comes back in two cases, a failed lookup above or a linked object that
                    // is not a NomenclatureObject, and callers cannot tell them apart.
                    return lnkedObj as NomenclatureObject;
                }
            }
            set
            {
                // Checking the link group first means an assignment on an object whose class lacks
                // this link is silently ignored instead of indexing a missing group.
                if (this.Links.ToOne.LinkGroups.Find(OperDSEParameters.LinkToDSE) != null)
                {
                    this.Links.ToOne[OperDSEParameters.LinkToDSE].SetLinkedObject(value);
                }
            }
        }

        /// <summary>
        /// Ссылка на родительскую пустую СЕ
        /// </summary>
        public NomenclatureObject LinkedParentSE
        {
            get
            {
                ReferenceObject lnkedObj;
                if (!TryGetObject(OperDSEParameters.LinkToParentSE, out lnkedObj))
                {
                    return null;
                }
                else
                {
                    return lnkedObj as NomenclatureObject;
                }
            }
            set
            {
                // This uses the same guard as LinkedDSE: with no parent-SE link group, the
                // assignment is dropped without error.
                if (this.Links.ToOne.LinkGroups.Find(OperDSEParameters.LinkToParentSE) != null)
                {
                    this.Links.ToOne[OperDSEParameters.LinkToParentSE].SetLinkedObject(value);
                }
            }
        }
        #endregion
    }
}
