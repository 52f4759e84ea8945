/*
 * Extends the macro context with the signature a macro is evaluated for. CreateSignature passes
 * that signature and the context itself to an accessor factory, which is how
 * SignatureMacroProvider builds its current-signature objects.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Signatures.Macros
{
    public class SignatureMacroContext : MacroContext
    {
        public SignatureMacroContext(ServerConnection connection, Signature signature) : base(connection)
        {
            Signature = signature;
        }

        public Signature Signature { get; }

        internal T CreateSignature<T>(SignatureAccessor.CreateInstanceDelegate<T> signatureCreator) where T : SignatureAccessor
        {
            return signatureCreator(Signature, this);
        }
    }
}
