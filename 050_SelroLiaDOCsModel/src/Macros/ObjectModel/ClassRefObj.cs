/*
 * Wraps a ClassObject and a MacroContext as a macro-facing object, in an English-labelled class
 * and a Russian-named twin that both derive from ClassObjectAccessor. Each class has only a
 * private constructor, so instances come from its static CreateInstance factory, which turns a
 * null class object into a null result instead of a wrapper.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    [TypeInfo(Language.EN, "Class Reference Object")]
    public class ClassRefObj : ClassObjectAccessor
    {
        private ClassRefObj(ClassObject classObject, MacroContext context)
            : base(classObject, context)
        {
        }

        /// <summary>
        /// Returns null for a null classObject, so callers must check the result. ReferenceEquals
        /// is used so that any overloaded equality operator on ClassObject cannot affect the null
        /// test.
        /// </summary>
        internal static ClassRefObj CreateInstance(ClassObject classObject, MacroContext context)
        {
            if (!object.ReferenceEquals(classObject, null))
                return new ClassRefObj(classObject, context);
            return null;
        }
    }

    /// <summary>
    /// Предоставляет методы и свойства для работы с объектом.
    /// </summary>
    [TypeInfo(Language.RU, Key = "ClassRefObj")]
    public class ТипОбъекта : ClassObjectAccessor
    {
        private ТипОбъекта(ClassObject classObject, MacroContext context)
            : base(classObject, context)
        {
        }

        /// <summary>
        /// Same null-to-null rule as the English factory.
        /// </summary>
        internal static ТипОбъекта CreateInstance(ClassObject classObject, MacroContext context)
        {
            if (!object.ReferenceEquals(classObject, null))
                return new ТипОбъекта(classObject, context);
            return null;
        }
    }
}
