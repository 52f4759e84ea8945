/*
 * Gives AppClient blocking versions of its settings and working-page operations. Each public
 * method builds a Func delegate over the same-named Async method of this class, hands it with its
 * own arguments to TaskSyncCall.Execute, and returns what that call returns, so code that cannot
 * await can reach the same operations. The methods keep no state of their own, and the optional
 * ClientCallContext is passed on unchanged, null included. Every method carries an AttachedTo
 * attribute whose string equals its method name, and the static Info property gives the class its
 * service identity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
namespace SelroLia.DOCs.Data.Services
{
    public abstract partial class AppClient : SelroLia.DOCs.RPC.Services.ServiceClient
    {
        /// <summary>
        /// The AttachedTo string is a literal, so renaming the method does not change it; the two
        /// names match only as long as both are edited together.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedTo("DeleteSettings")]
        public virtual Boolean DeleteSettings( Guid id, ClientCallContext context = null )
        {
            // Execute's type arguments list the wrapped method's parameter types in order and end
            // with the result type: Guid and ClientCallContext go in, Boolean comes out.
            return TaskSyncCall.Execute<Guid, ClientCallContext, Boolean>( new Func<Guid, ClientCallContext, ValueTask<Boolean>>( this.DeleteSettingsAsync ), id, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("ClearUserSettings")]
        public virtual void ClearUserSettings( List<System.Int32> users, String application, ClientCallContext context = null )
        {
            // Void operations use the Func form that returns a plain ValueTask and an Execute
            // overload with only parameter types, so nothing is returned to the caller.
            TaskSyncCall.Execute<List<System.Int32>, String, ClientCallContext>( new Func<List<System.Int32>, String, ClientCallContext, ValueTask>( this.ClearUserSettingsAsync ), users, application, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("ClearReferenceUsersSettings")]
        public virtual void ClearReferenceUsersSettings( Int32 groupId, Boolean clearViews, ClientCallContext context = null )
        {
            // Both groupId and clearViews go through as given; this wrapper checks neither value.
            TaskSyncCall.Execute<Int32, Boolean, ClientCallContext>( new Func<Int32, Boolean, ClientCallContext, ValueTask>( this.ClearReferenceUsersSettingsAsync ), groupId, clearViews, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("ClearReferenceUserWebSettings")]
        public virtual void ClearReferenceUserWebSettings( Int32 groupId, Int32 userId, Guid configId, ClientCallContext context = null )
        {
            // With three real arguments plus the context, the Func takes five type arguments, the
            // last being ValueTask as the return type.
            TaskSyncCall.Execute<Int32, Int32, Guid, ClientCallContext>( new Func<Int32, Int32, Guid, ClientCallContext, ValueTask>( this.ClearReferenceUserWebSettingsAsync ), groupId, userId, configId, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("GetWorkingPages")]
        public virtual List<SelroLia.DOCs.Data.Dialogs.WorkingPage> GetWorkingPages( List<SelroLia.DOCs.Data.Dialogs.PageType> pageTypes, ClientCallContext context = null )
        {
            // The caller's list of page types is handed on by reference; it is neither copied nor
            // checked for null or emptiness here.
            return TaskSyncCall.Execute<List<SelroLia.DOCs.Data.Dialogs.PageType>, ClientCallContext, List<SelroLia.DOCs.Data.Dialogs.WorkingPage>>( new Func<List<SelroLia.DOCs.Data.Dialogs.PageType>, ClientCallContext, ValueTask<List<SelroLia.DOCs.Data.Dialogs.WorkingPage>>>( this.GetWorkingPagesAsync ), pageTypes, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("GetWorkingPage")]
        public virtual SelroLia.DOCs.Data.Dialogs.WorkingPage GetWorkingPage( GuidKey pageKey, ClientCallContext context = null )
        {
            // A GuidKey identifies the page here, while GetWorkingPageData, DeleteWorkingPage and
            // the XML methods take an Int32 id instead.
            return TaskSyncCall.Execute<GuidKey, ClientCallContext, SelroLia.DOCs.Data.Dialogs.WorkingPage>( new Func<GuidKey, ClientCallContext, ValueTask<SelroLia.DOCs.Data.Dialogs.WorkingPage>>( this.GetWorkingPageAsync ), pageKey, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("GetWorkingPageData")]
        public virtual Byte[] GetWorkingPageData( Int32 pageId, ClientCallContext context = null )
        {
            // The page content comes back as the raw Byte[] produced by the async call, with no
            // copying or decoding in this wrapper.
            return TaskSyncCall.Execute<Int32, ClientCallContext, Byte[]>( new Func<Int32, ClientCallContext, ValueTask<Byte[]>>( this.GetWorkingPageDataAsync ), pageId, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("SaveWorkingPage")]
        public virtual GuidKey SaveWorkingPage( SelroLia.DOCs.Data.Dialogs.WorkingPage page, ClientCallContext context = null )
        {
            // The GuidKey returned is the same type GetWorkingPage takes, so a saved page can be
            // fetched again with that value.
            return TaskSyncCall.Execute<SelroLia.DOCs.Data.Dialogs.WorkingPage, ClientCallContext, GuidKey>( new Func<SelroLia.DOCs.Data.Dialogs.WorkingPage, ClientCallContext, ValueTask<GuidKey>>( this.SaveWorkingPageAsync ), page, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("DeleteWorkingPage")]
        public virtual Boolean DeleteWorkingPage( Int32 id, ClientCallContext context = null )
        {
            // The Boolean from the async call is returned as is, so its meaning is whatever
            // DeleteWorkingPageAsync reports.
            return TaskSyncCall.Execute<Int32, ClientCallContext, Boolean>( new Func<Int32, ClientCallContext, ValueTask<Boolean>>( this.DeleteWorkingPageAsync ), id, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("MoveWorkingPage")]
        public virtual Boolean MoveWorkingPage( Int32 pageId, Int32 orderChange, ClientCallContext context = null )
        {
            // orderChange is passed through unchanged with no range check here, so negative or
            // zero values reach the async method as given.
            return TaskSyncCall.Execute<Int32, Int32, ClientCallContext, Boolean>( new Func<Int32, Int32, ClientCallContext, ValueTask<Boolean>>( this.MoveWorkingPageAsync ), pageId, orderChange, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("ExportWorkingPages")]
        public virtual Stream ExportWorkingPages( List<System.Int32> pageIds, ClientCallContext context = null )
        {
            // The Stream is returned as the async call produced it; this wrapper does not read,
            // rewind or dispose it, so the caller holds it afterwards.
            return TaskSyncCall.Execute<List<System.Int32>, ClientCallContext, Stream>( new Func<List<System.Int32>, ClientCallContext, ValueTask<Stream>>( this.ExportWorkingPagesAsync ), pageIds, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("ImportWorkingPages")]
        public virtual List<SelroLia.DOCs.Data.Dialogs.WorkingPage> ImportWorkingPages( Stream data, ClientCallContext context = null )
        {
            // The incoming Stream is passed on without seeking or closing it; its position and
            // lifetime stay with the caller.
            return TaskSyncCall.Execute<Stream, ClientCallContext, List<SelroLia.DOCs.Data.Dialogs.WorkingPage>>( new Func<Stream, ClientCallContext, ValueTask<List<SelroLia.DOCs.Data.Dialogs.WorkingPage>>>( this.ImportWorkingPagesAsync ), data, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("GetWorkingPageDataXml")]
        public virtual String GetWorkingPageDataXml( Int32 pageId, ClientCallContext context = null )
        {
            // Reading the page as a String pairs with SetWorkingPageDataXml below, and both key
            // the page by the same Int32 id.
            return TaskSyncCall.Execute<Int32, ClientCallContext, String>( new Func<Int32, ClientCallContext, ValueTask<String>>( this.GetWorkingPageDataXmlAsync ), pageId, context );
        }
        
        [SelroLia.DOCs.RPC.Services.AttachedTo("SetWorkingPageDataXml")]
        public virtual Boolean SetWorkingPageDataXml( Int32 pageId, String xmlData, ClientCallContext context = null )
        {
            // xmlData goes through untouched, with no parsing or null check in this wrapper, and
            // the Boolean result comes straight from the async call.
            return TaskSyncCall.Execute<Int32, String, ClientCallContext, Boolean>( new Func<Int32, String, ClientCallContext, ValueTask<Boolean>>( this.SetWorkingPageDataXmlAsync ), pageId, xmlData, context );
        }
        /// <summary>
        /// Hides the base class Info with the identity of this service: namespace
        /// "SelroLia.DOCs.Data.Services", name "App". Code that reads AppClient.Info gets this
        /// value, not the base one.
        /// </summary>
        public static new ServiceInfo Info { get; } = new ServiceInfo( "SelroLia.DOCs.Data.Services", "App", InstanceMode.PerSession, TransferMode.Streamed );
    }
}
