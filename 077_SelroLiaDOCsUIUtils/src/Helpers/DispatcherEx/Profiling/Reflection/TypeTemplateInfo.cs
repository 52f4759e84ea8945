using System;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    /// <summary>
    /// Разложенная информация о типе
    /// </summary>
   internal sealed partial class TypeTemplateInfo
    {
        /// <summary>
        /// Вид типа
        /// </summary>
        public TypeKind Kind { get; private set; }
        /// <summary>
        /// Сам тип
        /// </summary>
        public Type Type { get; private set; }
        /// <summary>
        /// Генерик параметр
        /// </summary>
        public string GenericName { get; private set; }
        /// <summary>
        /// Вложенные типы
        /// </summary>
        public TypeTemplateInfo[] CompositeSubtypes { get; private set; }
        /// <summary>
        /// Является ValueTuple
        /// </summary>
        public bool IsValueTuple { get; private set; }
        /// <summary>
        /// Имена полей, если это ValueTuple
        /// </summary>
        public string[] TupleElementNames { get; private set; }

        /// <summary>
        /// Instances are built through setters here and through Set* helpers elsewhere, so each
        /// change produces a new instance rather than altering a shared one.
        /// </summary>
        public TypeTemplateInfo(TypeKind kind, Type type, string genericName, TypeTemplateInfo[] compositeSubtypes, bool isValueTuple, string[] tupleElementNames)
        {
            Kind = kind;
            Type = type;
            GenericName = genericName;
            CompositeSubtypes = compositeSubtypes;
            IsValueTuple = isValueTuple;
            TupleElementNames = tupleElementNames;
        }
    }
}
