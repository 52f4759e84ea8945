using System;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Представляет специализированную связь иерархии. 
    /// В специализированной связи иерархии родительский объект связи и объект-потомок всегда имеют заранее определённый тип.
    /// </summary>
    /// <typeparam name="TReference">Тип ссылки на комплексные иерархические связи.</typeparam>
    /// <typeparam name="TReferenceObject">Тип объекта, находящегося в комплексной иерархической связи.</typeparam>
    public abstract class SpecialComplexHierarchyLink<TReference, TReferenceObject> : ComplexHierarchyLink
        where TReference : Reference
        where TReferenceObject : ReferenceObject
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SpecialComplexHierarchyLink{TReference, TReferenceObject}"/> с определённой ссылкой.
        /// </summary>
        /// <param name="reference">Ссылка, содержащая данные о комплексной иерархической связи.</param>
        protected SpecialComplexHierarchyLink(TReference reference)
            : base(reference)
        {
            if (reference is null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            // Rejects a reference whose record type cannot be used as TReferenceObject, so the
            // typed Parent and Child casts below can succeed.
            reference.ValidateReferenceObjectType(typeof(TReferenceObject));
        }

        /// <summary>
        /// Ссылка, содержащая данные о комплексной связи.
        /// </summary>
        public new TReference Reference => (TReference)base.Reference;

        /// <summary>
        /// Объект, находящийся на верхнем уровне комплексной иерархической связи.
        /// </summary>
        public new TReferenceObject ParentObject => (TReferenceObject)base.ParentObject;

        /// <summary>
        /// Объект, находящийся на нижнем уровне комплексной иерархической связи.
        /// </summary>
        public new TReferenceObject ChildObject => (TReferenceObject)base.ChildObject;
    }
}
