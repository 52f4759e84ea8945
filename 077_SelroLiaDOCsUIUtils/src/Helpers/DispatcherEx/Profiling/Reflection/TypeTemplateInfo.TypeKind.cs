namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
   internal sealed partial class TypeTemplateInfo
    {
        /// <summary>
        /// Форма типа
        /// </summary>
        public enum TypeKind
        {
            /// <summary> Простой тип </summary>
            Simple,
            /// <summary> Объявление обобщенного типа </summary>
            GenericArgument,
            /// <summary> Составной тип, например "T0<T1>"</summary>
            Composite,
            /// <summary> Представление массива</summary>
            Array,
        }
    }
}
