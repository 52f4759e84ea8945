using System;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologicalEquipment
{
    /// <summary>
    /// Объект: Приспособления, инструмент и материалы
    /// </summary>
    public class AccessorieObject : TechnologicalEquipmentReferenceObject
    {
        /// <summary>
        /// Only code in this assembly can create this object.
        /// </summary>
        internal AccessorieObject(TechnologicalEquipmentReference reference) : base(reference)
        {
        }

        public static class AccessorieObjectRelations
        {
            /// <summary>
            /// Связь с каталожным номером изделия (Приспособления, Материалы, Инструменты) каталога (Приспособления), предусмотренного операционным эскизом (Связь между комплектом в операционном эскизе и каталговой единицей)
            /// </summary>
            public static readonly Guid CatalogueAccessorie = new Guid("1d11f626-ee27-4759-9c63-8e948daea49a");
        }

        /// <summary>
        /// Связь
        /// </summary>
        public OneToOneLink CatalogueAccessorieLink => (Links.ToOne.LinkGroups.Find(AccessorieObjectRelations.CatalogueAccessorie) != null) ? Links.ToOne[AccessorieObjectRelations.CatalogueAccessorie] : null;
    }
}
