/*
 * Wraps signature and signature-type model objects for macro code, each in an English-named and a
 * Russian-named class built on a shared accessor base. Every class hides its constructor behind a
 * static CreateInstance, which turns a null model object into a null wrapper. Each call builds a
 * fresh instance; these factories never consult the context for an existing wrapper.
 */
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SType = SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    [TypeInfo(Language.EN, "Signature")]
    public class SignatureObj : SignatureAccessor
    {
        private SignatureObj(SType.Signature signature, MacroContext context)
            : base(signature, context)
        {
        }

        public static SignatureObj CreateInstance(SType.Signature signature, MacroContext context)
        {
            // A null signature yields null rather than a wrapper around nothing, so callers must
            // check the result before use.
            if (signature == null)
                return null;
            return new SignatureObj(signature, context);
        }
    }

    /// <summary>
    /// Key repeats the English class name, SignatureObj, beside this Russian-named variant.
    /// </summary>
    [TypeInfo(Language.RU, Key = "SignatureObj")]
    public class Подпись : SignatureAccessor
    {
        private Подпись(SType.Signature signature, MacroContext context)
            : base(signature, context)
        {
        }

        public static Подпись CreateInstance(SType.Signature signature, MacroContext context)
        {
            if (signature == null)
                return null;
            return new Подпись(signature, context);
        }
    }

    [TypeInfo(Language.EN, "SignatureType")]
    public class SignatureTypeObj : SignatureTypeAccessor
    {
        private SignatureTypeObj(SType.SignatureType signatureType, MacroContext context)
            : base(signatureType, context)
        {
        }

        public static SignatureTypeObj CreateInstance(SType.SignatureType signatureType, MacroContext context)
        {
            if (signatureType == null)
                return null;
            return new SignatureTypeObj(signatureType, context);
        }
    }

    [TypeInfo(Language.RU, "Тип подписи", Key = "SignatureTypeObj")]
    public class ТипПодписи : SignatureTypeAccessor
    {
        private ТипПодписи(SType.SignatureType signatureType, MacroContext context)
            : base(signatureType, context)
        {
        }

        public static ТипПодписи CreateInstance(SType.SignatureType signatureType, MacroContext context)
        {
            if (signatureType == null)
                return null;
            return new ТипПодписи(signatureType, context);
        }
    }
}
