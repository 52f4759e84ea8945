/*
 * Brackets a set of edits to a reference object: the constructor starts changes when needed and
 * installs itself as the object's current session. One of EndChanges, EndChangesAsync,
 * CancelChanges or CancelChangesAsync then closes it, and any later use throws
 * ObjectDisposedException through Object. Sessions nest through _previousSession, which closing
 * puts back while the object is still changing. Dispose cancels a session that was never closed,
 * so a using block without EndChanges rolls the edits back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References
{
    public class EditSession : IDisposable
    {
        private ReferenceObject _object;
        private EditSession _previousSession;

        public EditSession( ReferenceObject referenceObject, bool newObject = true )
        {
            if ( referenceObject is null )
                throw new ArgumentNullException( nameof( referenceObject ) );

            // BeginChanges is skipped only when the object is passed as new, is already added and
            // has no session yet. An existing object, one not yet added, or one inside another
            // session always gets it.
            if ( !newObject || !referenceObject.IsAdded || referenceObject.EditSession != null )
                referenceObject.BeginChanges( true );

            _object = referenceObject;
            // The session already on the object is read before this one replaces it, so Release
            // can restore it later.
            _previousSession = _object.EditSession;
            _object.EditSession = this;
        }

        public ReferenceObject Object => _object ?? throw new ObjectDisposedException( "ReferenceObjectEditSession" );

        public bool EndChanges()
        {
            // Only the innermost session may close. If a nested session was opened on top of this
            // one, this call throws InvalidOperationException.
            if ( Object.EditSession != this )
                throw new InvalidOperationException();

            bool result = _object.EndChanges();
            Release();
            return result;
        }

        public async ValueTask<bool> EndChangesAsync( CancellationToken token = default )
        {
            if ( Object.EditSession != this )
                throw new InvalidOperationException();

            bool result = await _object.EndChangesAsync( token ).ConfigureAwait( false );
            Release();
            return result;
        }

        public void CancelChanges()
        {
            if ( Object.EditSession != this )
                throw new InvalidOperationException();

            _object.CancelChanges();
            Release();
        }

        public async ValueTask CancelChangesAsync( CancellationToken token = default )
        {
            if ( Object.EditSession != this )
                throw new InvalidOperationException();

            await _object.CancelChangesAsync( token ).ConfigureAwait( false );
            Release();
        }

        private void Release()
        {
            // The previous session is put back only while the object is still changing. The fields
            // are cleared either way, which is what makes Object throw afterwards.
            if ( _object.Changing )
            {
                _object.EditSession = _previousSession;
            }

            _object = null;
            _previousSession = null;
        }

        public void Dispose()
        {
            // _object is null once the session was ended or cancelled, so a second Dispose does
            // nothing. An open session is cancelled here, which throws InvalidOperationException
            // if another session is current.
            if ( _object != null )
                CancelChanges();

            GC.SuppressFinalize( this );
        }
    }
}
