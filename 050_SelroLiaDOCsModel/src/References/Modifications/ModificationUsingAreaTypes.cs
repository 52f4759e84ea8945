using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
    /// <summary>
    /// <inheritdoc cref="ModificationUsingAreaReference" path="/summary" />
    /// </summary>
    public class ModificationUsingAreaTypes : Classes.SpecialClassTree<ModificationUsingAreaType>
    {
        /// <summary>
        /// Built from the reference's parameter group; the tree is the sole creator of its class
        /// objects.
        /// </summary>
        internal ModificationUsingAreaTypes(ParameterGroup group) : base(group)
        { }
        /// <summary>
        /// Класс изменения с областью использования в спецификациях в связях иерархии.
        /// </summary>
        public new ModificationUsingAreaType UsingAreaType => Find(Keys.UsingArea);
        /// <inheritdoc />
        protected override ModificationUsingAreaType CreateClassObject(Guid classGuid)
        {
            // Every class guid yields the same wrapper type; the guid is not used to choose a
            // subtype.
            return new ModificationUsingAreaType(this);
        }
        /// <summary>
        /// Типы объектов.
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Класс изменения с областью использования в спецификациях в связях иерархии.
            /// </summary>
            public static readonly Guid UsingArea = new Guid("4551e0cd-31bd-48fb-801f-f5df8b88cbe9");
        }
    }
}
