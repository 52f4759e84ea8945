/*
 * Converts exceptions raised by the service layer into the model's own exception types. OnError is
 * the entry point: it sorts an exception by its runtime type, wraps timeouts, communication
 * failures and missing-service errors, and rethrows anything else unchanged. Detail faults go to
 * OnDetailError, which parses the server's fault type name into FaultType and uses a switch to
 * pick a specific exception, often filled from the fault's Code or typed Error payload.
 * GetExceptionMessage supplies server-provided text for some access-denied cases. The class keeps
 * no state, so calls are independent and may come from any thread.
 */
using System;
using System.Runtime.ExceptionServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Exceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    /// <summary>
    /// Static and stateless; every member only reads the exception it is given and either throws or
    /// returns.
    /// </summary>
    internal static class ServerConnectionErrors
    {
        /// <summary>
        /// Rethrows only, apart from detail faults whose type has a callback case; those can
        /// return normally, so callers must not assume this method always throws.
        /// </summary>
        public static void OnError( Exception exception, FaultCallback callback = null )
        {
            // Only detail faults can reach the callback, so the callback is forwarded on this
            // branch alone.
            var detailException = exception as ServiceDetailException;
            if( detailException != null )
            {
                // When OnDetailError returns normally because a callback took the fault, OnError
                // falls out of the if chain and returns too.
                OnDetailError( detailException, callback );
            }
            else if( exception is TimeoutException || exception is ServiceCommunicationException )
            {
                throw new CommunicationErrorException( (Exception)exception );
            }
            else if( exception is ServiceNotFoundException serviceNotFoundException )
            {
                throw new ServerNotFoundException( serviceNotFoundException.Name, exception );
            }
            else
            {
                // Capture and Throw rethrow the same exception object with its original stack
                // trace kept, unlike wrapping it in a new exception.
                ExceptionDispatchInfo.Capture( exception ).Throw();
            }
        }

        /// <summary>
        /// Maps the server's fault type name onto FaultType and throws the matching exception. A
        /// type name that FaultType does not contain gives a generic server error with the unknown
        /// fault type.
        /// </summary>
        private static void OnDetailError( ServiceDetailException exception, FaultCallback callback )
        {
            // A null type name skips parsing and becomes a generic error with FaultType.Unknown.
            // An empty or whitespace name reaches Enum.Parse, which throws ArgumentException, so
            // it ends in the same result through the catch.
            string exceptionType = exception.Type;
            if( exceptionType == null )
                throw new ServerErrorException( Messages.ServerError, FaultType.Unknown, exception );

            // The try covers the whole switch as well as the parse. An ArgumentException from any
            // call inside it, including the callback invoked below, is therefore also turned into
            // a generic Unknown server error.
            try
            {
                // Parsing ignores case, so "importerror" and "ImportError" both map to the same
                // value. An unknown name throws ArgumentException, which the catch below turns
                // into a generic server error.
                FaultType type = (FaultType)Enum.Parse( typeof( FaultType ), exceptionType, true );
                // Most cases throw directly. The three callback cases and ObjectNotFound can break
                // out instead, and any parsed value with no case also falls through to the generic
                // throw after the switch.
                switch( type )
                {
                    // The server refuses a login it finds no user for with AccessDenied.
                    case FaultType.AccessDenied:
                    // Both login faults give an AuthorizationErrorException with no detail, which
                    // is separate from the AccessDeniedException used below for permission faults.
                    case FaultType.WrongLogin:
                        throw new AuthorizationErrorException();
                    case FaultType.InternalServerError:
                        // Typed InternalErrorData is passed on when the payload carries it;
                        // otherwise the detail exception itself is handed over.
                        if( exception.Error is InternalErrorData errorData )
                            throw new InternalServerErrorException( exception.Code, errorData );
                        else
                            throw new InternalServerErrorException( exception.Code, exception );
                    case FaultType.DatabaseError:
                        throw new DatabaseServerErrorException( exception.Code, exception );
                    case FaultType.UnsupportedImportFileFormatError:
                        // The specific import error needs a CustomErrorData payload holding an
                        // ImportFaultDetail with a usable product version. Every other shape ends
                        // in the parameterless exception at the end of this case.
                        if( exception.Error is CustomErrorData customErrorData && customErrorData.Get<ImportFaultDetail>() is ImportFaultDetail importFaultDetail )
                        {
                            Version version;
                            // Version.TryParse needs at least major and minor parts. For example,
                            // "3.0" gives version 3.0, while "3" or "abc" fail and fall through to
                            // the parameterless ImportErrorException.
                            if( !string.IsNullOrEmpty( importFaultDetail.FileFormatProductVersion ) && Version.TryParse( importFaultDetail.FileFormatProductVersion, out version ) )
                                throw new ImportErrorException( version );
                        }

                        throw new ImportErrorException();
                    case FaultType.ExportError:
                        // The null-conditional access makes a null payload, or one that is not
                        // CustomErrorData, produce null. The pattern then fails and the
                        // parameterless ExportErrorException is thrown.
                        if( ( exception.Error as CustomErrorData )?.Get<ExportFaultDetail>() is ExportFaultDetail exportFaultDetail )
                            throw new ExportErrorException( exportFaultDetail.Code, exportFaultDetail.Information );

                        throw new ExportErrorException();
                    case FaultType.ImportCanceled:
                        throw new ImportCanceledException();
                    case FaultType.ExportCanceled:
                        throw new ExportCanceledException();
                    case FaultType.ConcurrencyException:
                    {
                        // The result of TryParse is ignored. A null or non-numeric Code such as
                        // "abc" leaves objectId at 0, while "42" gives 42.
                        int.TryParse( exception.Code, out var objectId );
                        Version fileVersion = null;
                        var fileRecordIsRedundant = false;
                        var fileNoticeAboutRedundancy = string.Empty;

                        // At least two entries are needed before any are read. For example, Data
                        // ["2.1", "True", "note"] gives version 2.1, redundant true and notice
                        // "note", while a single entry leaves all three defaults.
                        if( exception.Error is StringArrayErrorData concurrencyExceptionData && concurrencyExceptionData.Data != null && concurrencyExceptionData.Data.Length > 1 )
                        {
                            if( !Version.TryParse( concurrencyExceptionData.Data[ 0 ], out fileVersion ) )
                            {
                                fileVersion = null;
                            }
                            // The comparison is exact and case-sensitive against "True", so "true"
                            // or "1" count as false.
                            fileRecordIsRedundant = concurrencyExceptionData.Data[ 1 ] == Boolean.TrueString;

                            // The third entry is optional; without it the notice stays an empty
                            // string rather than null.
                            if( concurrencyExceptionData.Data.Length > 2 )
                            {
                                fileNoticeAboutRedundancy = concurrencyExceptionData.Data[ 2 ];
                            }
                        }

                        // Always thrown for this fault type, with defaults standing in for any
                        // data the payload lacks.
                        throw new ConcurrencyException( objectId, fileVersion, fileRecordIsRedundant, fileNoticeAboutRedundancy );
                    }
                    case FaultType.CheckInErrorObjects:
                        throw new CheckInErrorObjectsException();
                    case FaultType.CheckInError:
                        throw new CheckInErrorException();
                    case FaultType.UndoCheckOutError:
                        throw new UndoCheckOutErrorException();
                    case FaultType.ParameterGroupActivationError:
                        // The server's message text is used when the payload is StringErrorData;
                        // otherwise the exception's own default applies.
                        if( exception.Error is StringErrorData activationData )
                            throw new ParameterGroupActivationException( activationData.Message );
                        else
                            throw new ParameterGroupActivationException();
                    case FaultType.ReferenceDeactivationError:
                        throw new ReferenceDeactivationException();
                    case FaultType.FileSegmentNotFound:
                        throw new FileSegmentNotFoundException( exception.Code );
                    case FaultType.TableExistsError:
                        if( exception.Error is StringErrorData tableExistsData )
                            throw new TableExistsException( tableExistsData.Message );
                        else
                            throw new TableExistsException( "%error%" );
                    case FaultType.ParameterInfoExistsError:
                        throw new ParameterInfoExistsError();
                    case FaultType.FileSegmentStoreCreationError:
                        throw new FileSegmentStoreCreationException( exception.Code );
                    case FaultType.CreateFileDenied:
                        // Each access-denied case passes the parsed type along, so callers can
                        // tell which operation was refused even where two faults share a message,
                        // as SetFileVersionDenied and EditFileDenied do.
                        throw new AccessDeniedException( Messages.NoRightsToCreateFile, type );
                    case FaultType.CreateFileErrors:
                        throw new AccessDeniedException( Messages.NoRightsToCreateFiles, type );
                    case FaultType.EditFileDenied:
                        throw new AccessDeniedException( Messages.NoRightsToEditFile, type );
                    case FaultType.EditFilesDenied:
                        throw new AccessDeniedException( Messages.NoRightsToEditFiles, type );
                    case FaultType.ChangeReferenceExtendedParametersDenied:
                        throw new AccessDeniedException( Messages.NoRightsToChangeExtendedParameters, type );
                    case FaultType.SetFileVersionDenied:
                        throw new AccessDeniedException( Messages.NoRightsToEditFile, type );
                    case FaultType.ViewFileDenied:
                        throw new AccessDeniedException( Messages.NoRightsToReadFile, type );
                    case FaultType.CreateReferenceObjectDeniedError:
                        // GetExceptionMessage prefers non-blank server text in Code over the local
                        // message.
                        throw new AccessDeniedException( GetExceptionMessage( exception, Messages.NoRightsToCreateObject ), type );
                    case FaultType.ChangeReferenceObjectDeniedError:
                        throw new AccessDeniedException( GetExceptionMessage( exception, Messages.NoRightsToEditObject ), type );
                    case FaultType.DeleteReferenceObjectDeniedError:
                        throw new AccessDeniedException( GetExceptionMessage( exception, Messages.NoRightsToDeleteObject ), type );
                    case FaultType.ChangeAccessDeniedError:
                        throw new AccessDeniedException( Messages.NoRightsToChangeAccess, type );
                    case FaultType.EditingObjectRemarksDeniedError:
                        throw new AccessDeniedException( Messages.EditingObjectRemarksDeniedError, type );
                    case FaultType.ChangeObjectOwnerDeniedError:
                        throw new AccessDeniedException( GetExceptionMessage( exception, Messages.NoRightsToChangeObjectOwner ), type );
                    case FaultType.FileLockError:
                        throw new FileLockErrorException();
                    case FaultType.LockReferenceObjectError:
                        throw new ObjectLockErrorException();
                    case FaultType.LicenseIsBusy:
                        // Enum.TryParse here is case-sensitive. When the message does not name a
                        // LicenseId, only the code is passed on.
                        if( exception.Error is StringErrorData licenseErrorData && Enum.TryParse( licenseErrorData.Message, out LicenseId licenseId ) )
                            throw new LicenseException( exception.Code, licenseId );
                        else
                            throw new LicenseException( exception.Code );
                    case FaultType.CreateReferenceDeniedError:
                        throw new AccessDeniedException( Messages.NoRightsToCreateReference, type );
                    case FaultType.ChangeReferenceStructureDeniedError:
                        throw new AccessDeniedException( Messages.NoRightsToEditReference, type );
                    case FaultType.EditReferencesDenied:
                        throw new AccessDeniedException( Messages.NoRightsToEditReference, type );
                    case FaultType.ViewReferenceDenied:
                        throw new AccessDeniedException( Messages.NoRightsToReadReference, type );
                    case FaultType.FileSegmentPropertiesError:
                    case FaultType.ChangeVaultError:
                    case FaultType.ReadOnlyDatasetError:
                        // These three faults are the only ones handed to the callback. After it
                        // runs, the method returns without throwing; without a callback they fall
                        // through to the generic server error carrying the parsed type.
                        if( callback != null )
                        {
                            callback.Invoke( type, exception );
                            return;
                        }

                        break;
                    case FaultType.ReferenceIsNotActiveError:
                        // The Code must exactly equal the string form of
                        // SystemParameterGroups.Users for the user-reference exception. Otherwise
                        // the StringErrorData message is used when present, and the Code when it
                        // is not.
                        if( exception.Code != null && exception.Code.Equals( SystemParameterGroups.Users.ToString() ) )
                            throw new UserReferenceNotAvailableException();

                        if( exception.Error is StringErrorData keyNotFoundData )
                            throw new ReferenceIsNotActiveException( keyNotFoundData.Message );
                        else
                            throw new ReferenceIsNotActiveException( exception.Code );
                    case FaultType.RestoreRecycleBinError:
                        throw new RestoreRecycleBinError();
                    case FaultType.ObjectOfClassExistsError:
                        throw new ObjectOfClassExistsException();
                    case FaultType.ParameterNotFound:
                        throw new ParameterNotFoundException();
                    case FaultType.ParameterGroupNotFound:
                        throw new ParameterGroupNotFoundException();
                    case FaultType.ParameterSystemProtected:
                        throw new ParameterSystemProtectedException();
                    case FaultType.ParameterGroupSystemProtected:
                        throw new ParameterGroupSystemProtectedException();
                    case FaultType.ParameterNotSaved:
                        throw new ParameterNotSavedException();
                    case FaultType.ParameterGroupNotSaved:
                        throw new ParameterGroupNotSavedException();
                    case FaultType.ObjectHasChildren:
                        throw new ObjectHasChildrenException();
                    case FaultType.TableNameReserved:
                        throw new TableNameReservedException();
                    case FaultType.AccessGroupIsInUseError:
                        // FaultType.AccessGroupIsInUseError is the same value as type in this
                        // case, so this matches the other access-denied throws.
                        throw new AccessDeniedException( Messages.AccessGroupIsInUseError, FaultType.AccessGroupIsInUseError );
                    case FaultType.ReferenceContainsLockedObjects:
                        // Faults mapped to InvalidOperationException keep only a localized
                        // message; their FaultType is not carried to the caller.
                        throw new InvalidOperationException( Messages.ReferenceContainsLockedObjects );
                    case FaultType.FolderContainsCheckedOutObjectsError:
                        throw new InvalidOperationException( Messages.FolderContainsCheckedOutObjects );
                    case FaultType.MovingFolderIntoItselfError:
                        throw new InvalidOperationException( Messages.MovingFolderIntoItself );
                    case FaultType.ChangeReferenceObjectSignatureDeniedError:
                        throw new InvalidOperationException( Messages.ChangeReferenceObjectSignatureDenied );
                    case FaultType.ConfigurationAccessError:
                        throw new ConfigurationAccessException( exception.Code );
                    case FaultType.ObjectNotFound:
                        // An ObjectNotFound fault with a null or empty Code breaks out and becomes
                        // a generic server error instead of an ObjectNotFoundException.
                        if( !string.IsNullOrEmpty( exception.Code ) )
                            throw new ObjectNotFoundException( exception.Code );

                        break;
                    case FaultType.PasswordNotMeetsSecurityRequirements:
                        throw new PasswordNotMeetsSecurityRequirementsException( exception.Code );
                    case FaultType.CreateConfigurationDeniedError:
                        throw new CreateConfigurationException();
                    case FaultType.ChangeConfigurationDeniedError:
                        throw new ChangeConfigurationException();
                    case FaultType.DeleteConfigurationDeniedError:
                        throw new DeleteConfigurationException();
                    case FaultType.WindowsAuthorizationNotSupported:
                        throw new WindowsAuthorizationNotSupportedException();
                    case FaultType.ConnectRateLimitExceeded:
                        throw new ConnectRateLimitExceededException();
                    case FaultType.SubstituteAlreadyExists:
                        throw new SubstituteAlreadyExistsException();
                    case FaultType.ApplicabilityByIntervalsIsNotLoadedYet:
                        throw new InvalidOperationException( Messages.ApplicabilityByIntervalsIsNotLoadedMessage );
                    case FaultType.ApplicabilityWasReloaded:
                        throw new InvalidOperationException( Messages.ApplicabilityWasReloadedMessage );
                    case FaultType.ChangeReferenceObjectClassDeniedError:
                        throw new AccessDeniedException( GetExceptionMessage( exception, Messages.NoRightsToChangeClass ), type );
                    case FaultType.SourceApplyingSubstituteIntervalsChanged:
                        throw new InvalidOperationException( Messages.SourceApplicabilityIntervalsChangedMessage );
                    case FaultType.ReferenceCatalogFolderNotFound:
                        // A missing or differently typed payload gives an empty string instead of
                        // null.
                        throw new ReferenceCatalogFolderNotFoundException( ( exception.Error as StringErrorData )?.Message ?? string.Empty );
                    case FaultType.ChangeOrderIndexAccessDeniedError:
                        throw new AccessDeniedException( Messages.ChangeOrderIndexAccessDeniedError, type );
                    case FaultType.InstancesDatasetAccessDeniedError:
                        throw new InstancesDatasetAccessDeniedException( ( exception.Error as StringErrorData )?.Message ?? string.Empty );
                    case FaultType.AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext:
                        throw new InvalidOperationException( Messages.AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext );
                    case FaultType.InstancesReferenceNotFound:
                        throw new InvalidOperationException( Messages.InstancesReferenceNotFoundError );
                    case FaultType.OriginalOfApplyingSubstituteIsLocked:
                        throw new InvalidOperationException( Messages.OriginalOfApplyingSubstituteIsLocked );
                    case FaultType.AttemptToDeleteLinkOnDesktop:
                        throw new InvalidOperationException( Messages.AttemptToChangeLinkOnDesktop );
                    case FaultType.MultipleLoginsNotAllowed:
                        throw new MultipleLoginsNotAllowedException( ( exception.Error as StringErrorData ).Message );
                    case FaultType.DeleteCharacteristicWithUsages:
                        throw new DeleteCharacteristicWithUsagesException();
                    case FaultType.CannotDeleteStructureVariantsError:
                        throw new InvalidOperationException( Messages.CannotDeleteStructureVariantsError );
                    case FaultType.CannotChangeAccessInstancesReference:
                        throw new InvalidOperationException( Messages.CannotChangeAccessInstancesReferenceError );
                    case FaultType.CannotDisableInstancesSupportError:
                        throw new InvalidOperationException( Messages.CannotDisableInstancesSupportError );
                    case FaultType.FileCheckInError:
                        throw new FileCheckInErrorException();
                }

                // Reached by the break cases and by values with no case, such as a numeric name
                // that Enum.Parse accepts but that has no named member. It carries the parsed
                // type, whereas names that fail to parse get Unknown from the catch below.
                throw new ServerErrorException( Messages.ServerError, type, exception );
            }
            catch( ArgumentException ) { throw new ServerErrorException( Messages.ServerError, FaultType.Unknown, exception ); }
        }

        /// <summary>
        /// Returns Code when it holds any non-whitespace text; otherwise the default. For example,
        /// a Code of "  " yields defaultMessage, and with no argument that default is the empty
        /// string.
        /// </summary>
        private static string GetExceptionMessage( ServiceDetailException exception, string defaultMessage = "" )
        {
            if( !string.IsNullOrWhiteSpace( exception.Code ) )
            {
                return exception.Code;
            }

            return defaultMessage;
        }
    }
}
