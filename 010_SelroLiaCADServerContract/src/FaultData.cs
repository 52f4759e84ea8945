/*
 * Turns an exception and its chain of inner exceptions into two serializable string lists, so that
 * the fault can be sent to a client as a data contract. Entry i in each list describes the same
 * exception, starting with the outermost one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.CAD.Server.Contract
{
    [DataContract]
    public class FaultData
    {
        public FaultData( Exception e )
        {
            this.Messages    = new List<String>();
            this.StackTraces = new List<String>();

            // A null exception leaves both lists empty instead of throwing.
            if ( e == null )
                return;

            this.AddExceptionData( e );
        }

        [DataMember]
        public List<String> Messages   { get; set; }
        [DataMember]
        public List<String> StackTraces { get; set; }

        private void AddExceptionData( Exception e )
        {
            // An InvalidOperationException wrapping an IOException gives
            // "[InvalidOperationException] …" first, then "[IOException] …".
            this.Messages   .Add( String.Format( "[{0}] {1}", e.GetType().Name, e.Message ) );
            this.StackTraces.Add( e.StackTrace );

            if ( e.InnerException != null )
                this.AddExceptionData( e.InnerException );
        }
    }
}
