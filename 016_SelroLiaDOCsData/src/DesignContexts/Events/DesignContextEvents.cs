/*
 * Events raised on design contexts when a substitute is applied, copied or moved, serialized by
 * data contract through their abstract base. Each event names the substitute and the design
 * context it concerns. Copy and move events also name the source substitute and the source design
 * context.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.DesignContexts.Events
{
    /// <summary>
    /// The KnownType list lets a DataContractSerializer handle these three subclasses where the
    /// base type is declared; a subclass left off the list cannot be serialized that way.
    /// </summary>
    [DataContract]
    [KnownType( typeof( SubstituteAppliedDesignContextEvent ) )]
    [KnownType( typeof( SubstituteCopiedDesignContextEvent ) )]
    [KnownType( typeof( SubstituteMovedDesignContextEvent ) )]
    public abstract class DesignContextEvent
    {
    }

    [DataContract]
    public class SubstituteAppliedDesignContextEvent : DesignContextEvent
    {
        /// <summary>
        /// With EmitDefaultValue false, an id of 0 is left out of the output and reads back as 0.
        /// </summary>
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual int SubstituteId { get; set; }
        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual int DesignContextId { get; set; }
    }

    [DataContract]
    public class SubstituteCopiedDesignContextEvent : DesignContextEvent
    {
        [DataMember( Order = 100, EmitDefaultValue = false )]
        public virtual int SubstituteId { get; set; }
        [DataMember( Order = 101, EmitDefaultValue = false )]
        public virtual int DesignContextId { get; set; }
        [DataMember( Order = 102, EmitDefaultValue = false )]
        public virtual int SourceSubstituteId { get; set; }
        [DataMember( Order = 103, EmitDefaultValue = false )]
        public virtual int SourceDesignContextId { get; set; }
    }

    [DataContract]
    public class SubstituteMovedDesignContextEvent : DesignContextEvent
    {
        [DataMember( Order = 100, EmitDefaultValue = false )]
        public virtual int SubstituteId { get; set; }
        [DataMember( Order = 101, EmitDefaultValue = false )]
        public virtual int DesignContextId { get; set; }
        [DataMember( Order = 102, EmitDefaultValue = false )]
        public virtual int SourceSubstituteId { get; set; }
        [DataMember( Order = 103, EmitDefaultValue = false )]
        public virtual int SourceDesignContextId { get; set; }
    }
}
