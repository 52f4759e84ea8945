/*
 * Base class for compiled signature macros. It exposes the context's signature through an English
 * property and a Russian one. Both properties share one cached accessor, which is built from the
 * context the first time it is read.
 */
using System.Linq.Expressions;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Math;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Signatures.Macros
{
    public class SignatureMacroProvider : MacroProvider
    {
        public SignatureMacroProvider(SignatureMacroContext context) : base(context)
        {
        }

        public new SignatureMacroContext Context
        {
            get => (SignatureMacroContext)base.Context;
        }

        [Info(Language.EN, "Current Signature")]
        public SignatureObj CurrentSignature
        {
            get
            {
                // The cached accessor is reused only while it is of the type asked for. Otherwise
                // a new one is created from the context and replaces it, so the two properties do
                // not keep separate caches.
                if (!(_currentSignature is SignatureObj))
                {
                    _currentSignature = Context.CreateSignature(SignatureObj.CreateInstance);
                }

                return (SignatureObj)_currentSignature;
            }
        }

        [Info(Language.RU, "Текущая подпись", Key = "CurrentSignature")]
        public Подпись ТекущаяПодпись
        {
            get
            {
                if (!(_currentSignature is Подпись))
                {
                    _currentSignature = Context.CreateSignature(Подпись.CreateInstance);
                }

                return (Подпись)_currentSignature;
            }
        }

        private SignatureAccessor _currentSignature;
    }
}
