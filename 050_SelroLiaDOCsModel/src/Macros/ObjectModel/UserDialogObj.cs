/*
 * Wraps user dialog model objects for macro code in a Russian-named and an English-named class
 * that share one accessor base. The public factories first ask the macro context for a wrapper
 * tied to the object and construct one only when that returns null. An explicit cast from the
 * generic Объект wrapper checks that the underlying object is a user dialog, then builds through
 * the private factory from the source accessor. Implicit casts go the other way: to Объект for the
 * Russian class, and to RefObj for the English one.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using USertDialogs = SelroLia.DOCs.Model.References.UserDialogs;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    [TypeInfo(Language.RU, "Пользовательский диалог", Key = "UserDialogObj")]
    public class ПользовательскийДиалог : UserDialogObjectAccessor
    {
        private ПользовательскийДиалог(USertDialogs.UserDialogObject @object, MacroContext context)
            : base(@object, context)
        {
        }

        private ПользовательскийДиалог(ObjectAccessor source)
            : base(source)
        {
        }

        public static ПользовательскийДиалог CreateInstance(USertDialogs.UserDialogObject @object, MacroContext context)
        {
            if (@object == null)
                return null;

            // Whatever wrapper the context returns for this object is reused; the constructor runs
            // only when that lookup yields null.
            return context.GetObjectFromContext<ПользовательскийДиалог>(@object) ??
                new ПользовательскийДиалог(@object, context);
        }

        /// <summary>
        /// Used only as the builder handed to CastTo in the explicit cast, so it builds from an
        /// existing accessor rather than from a model object.
        /// </summary>
        private static ПользовательскийДиалог CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<ПользовательскийДиалог>(source) ??
                new ПользовательскийДиалог(source);
        }

        public static explicit operator ПользовательскийДиалог(Объект @object)
        {
            return @object?.CastTo<ПользовательскийДиалог>(obj => obj is USertDialogs.UserDialogObject, CreateInstance);
        }

        public static implicit operator Объект(ПользовательскийДиалог @object)
        {
            return @object?.CastFrom<Объект>(Объект.CreateInstance);
        }
    }

    [TypeInfo(Language.EN, "User Dialog")]
    public class UserDialogObj : UserDialogObjectAccessor
    {
        private UserDialogObj(USertDialogs.UserDialogObject @object, MacroContext context)
            : base(@object, context)
        {
        }

        private UserDialogObj(ObjectAccessor source)
            : base(source)
        {
        }

        public static UserDialogObj CreateInstance(USertDialogs.UserDialogObject @object, MacroContext context)
        {
            if (@object == null)
                return null;

            return context.GetObjectFromContext<UserDialogObj>(@object) ?? new UserDialogObj(@object, context);
        }

        private static UserDialogObj CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<UserDialogObj>(source) ?? new UserDialogObj(source);
        }

        public static explicit operator UserDialogObj(Объект @object)
        {
            // The predicate admits only objects that are user dialogs, and a null operand returns
            // null through the null-conditional call.
            return @object?.CastTo<UserDialogObj>(obj => obj is USertDialogs.UserDialogObject, CreateInstance);
        }

        public static implicit operator RefObj(UserDialogObj @object)
        {
            return @object?.CastFrom<RefObj>(RefObj.CreateInstance);
        }
    }
}
