using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Представляет объект специального справочника.
    /// </summary>
    /// <typeparam name="TReference">Тип справочника, объекты которого должен создавать плагин.</typeparam>
    public abstract class SpecialReferenceObject<TReference> : ReferenceObject
        where TReference : Reference
    {
        /// <summary>
        /// Конструктор объекта справочника.
        /// </summary>
        /// <param name="reference">Справочник, которому будет принадлежать новый объект.</param>
        /// <exception cref="System.ArgumentNullException">В случае, если параметр <tt>reference</tt> равен null.</exception> 
        protected SpecialReferenceObject(TReference reference)
            : base(reference)
        {
            // Checked after the base constructor has already received the reference, so this
            // guards only the validation that follows.
            if (reference == null)
                throw new ArgumentNullException("reference");

            // Throws InvalidOperationException when the owning reference does not accept this
            // object's runtime type, so a mismatched pairing fails at construction.
            reference.ValidateReferenceObjectType(this);
        }

        /// <summary>
        /// Справочник, которому принадлежит этот объект.
        /// </summary>
        new public TReference Reference
        {
            // A direct cast, so a base reference that is not a TReference throws
            // InvalidCastException rather than returning null.
            get { return (TReference)base.Reference; }
        }
    }
}
