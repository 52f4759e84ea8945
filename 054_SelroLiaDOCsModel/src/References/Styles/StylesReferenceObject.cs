using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Styles
{
    /// <summary>
    /// Представляет тип, определяющий ссылочный объект "Стиль".
    /// </summary>
    public abstract class StylesReferenceObject : SpecialReferenceObject<StylesReference>
    {
        /// <summary>
        /// Создает новый экземпляр <see cref="StylesReferenceObject"/>.
        /// </summary>
        /// <param name="reference">Ссылочный справочник, к которому будет относиться создаваемый ссылочный объект.</param>
        internal StylesReferenceObject(StylesReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Возвращает ключи служебных полей ссылочного справочника "Стили".
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Имя
            /// </summary>
            public static readonly Guid Name = new Guid("7441afb3-db35-4907-acbf-8966cf0c5b59");
            /// <summary>
            /// Описание стиля
            /// </summary>
            public static readonly Guid StyleDescription = new Guid("f34e786c-7ed8-417a-bfd4-a8a4424b92a3");
            /// <summary>
            /// Обозначение
            /// </summary>
            public static readonly Guid Code = new Guid("59dbe27a-68f7-4457-a4e7-792df5d0a5fb");
        }


        /// <summary>
        /// Safe only while every class of this reference is a StyleType; any other class makes the
        /// cast throw.
        /// </summary>
        public new StyleType Class => (StyleType)base.Class;

        /// <summary>
        /// Параметр "Имя стиля".
        /// </summary>
        public Parameters.StringParameter Name => (StringParameter)this[FieldKeys.Name];
        /// <summary>
        /// Параметр "Описание стиля".
        /// </summary>
        public Parameters.StringParameter StyleDescription => (StringParameter)this[FieldKeys.StyleDescription];
        /// <summary>
        /// Параметр "Обозначение".
        /// </summary>
        public Parameters.StringParameter Code => (StringParameter)this[FieldKeys.Code];
    }
}
