using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    /// <summary>
    /// Тип объекта задачи "Таблицы опций".
    /// </summary>
    public class OptionsTableSetType : ClassObject
    {
        /// <summary>
        /// Created only by the owning type tree, in CreateClassObject.
        /// </summary>
        internal OptionsTableSetType(OptionsTableSetTypes owner) : base(owner)
        {
        }

        /// <summary>
        /// Возвращает владельца.
        /// </summary>
        public new OptionsTableSetTypes Classes
        {
            get { return (OptionsTableSetTypes)base.Classes; }
        }
        
        /// <summary>
        /// Набор таблиц опций.
        /// </summary>
        public bool IsOptionsTableSet
        {
            // True for this type and for types inheriting it, not only for an exact match.
            get { return IsInherit(OptionsTableSetTypes.Keys.OptionsTableSet); }
        }
    }

    /// <summary>
    /// Типы объектов задачи "Таблицы опций".
    /// </summary>
    public class OptionsTableSetTypes : SpecialClassTree<OptionsTableSetType>
    {
        internal OptionsTableSetTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Возвращает тип объекта "Набор таблиц опций".
        /// </summary>
        public OptionsTableSetType OptionsTableSet
        {
            // Looks up the type by its key in this tree.
            get { return Find(Keys.OptionsTableSet); }
        }

        /// <summary>
        /// Создает объект OptionsTableSetType.
        /// </summary>
        /// <param name="classGuid">Идентификатор типа в родительском классе.</param>
        /// <returns>Вновь созданный объект OptionsTableSetType.</returns>
        protected override OptionsTableSetType CreateClassObject(Guid classGuid)
        {
            // The same class is used for every type key; the key argument is not used.
            return new OptionsTableSetType(this);
        }

        /// <summary>
        /// Ключи типов объектов.
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Идентификатор типа объекта "Набор таблиц опций".
            /// </summary>
            public static readonly Guid OptionsTableSet = new Guid("9a2fe1df-af97-47fe-add2-1508551a907b");
        }
    }
}
