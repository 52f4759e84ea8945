/*
 * Maps each CollisionCategories value to its localized display text from the Texts resources and
 * throws for any value outside the listed cases.
 */
using System;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Содержит методы-расширения для <see cref="CollisionCategories"/>.
    /// </summary>
    public static class CollisionCategoriesExtension
    {
        #region Methods
        
        /// <summary>
        /// Получает текст категории коллизии.
        /// </summary>
        /// <param name="category">Категория коллизии.</param>
        /// <returns>Локализованный текст категории коллизии.</returns>
        public static string GetText(this CollisionCategories category)
        {
            // Each of the six named categories maps to exactly one resource string; Hierarchy uses
            // HierarchyFailure rather than a key of the same name.
            switch (category)
            {
                case CollisionCategories.None: return Texts.Undefined;
                case CollisionCategories.Dates: return Texts.Dates;
                case CollisionCategories.Dependencies: return Texts.Dependencies;
                case CollisionCategories.Hierarchy: return Texts.HierarchyFailure;
                case CollisionCategories.Links: return Texts.Links;
                case CollisionCategories.Resources: return Texts.Resources;
                // Reached for any value that is not one of the named cases, such as an integer
                // cast to the enum; the exception message comes from Messages, not Texts.
                default: throw new ArgumentException(Messages.UnknownCollisionCategoryType);
            }
        }

        #endregion Methods
    }
}
