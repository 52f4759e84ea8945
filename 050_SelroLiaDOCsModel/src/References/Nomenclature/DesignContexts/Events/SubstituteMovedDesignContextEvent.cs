namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    /// <summary>
    /// A substitute was moved from a source design context; SubstituteId and DesignContextId
    /// describe the result.
    /// </summary>
    internal sealed class SubstituteMovedDesignContextEvent : DesignContextEvent
    {
        public SubstituteMovedDesignContextEvent(int substituteId, int designContextId, int sourceSubstituteId, int sourceDesignContextId)
        {
            SubstituteId = substituteId;
            DesignContextId = designContextId;
            SourceSubstituteId = sourceSubstituteId;
            SourceDesignContextId = sourceDesignContextId;
        }

        public int SubstituteId { get; }

        public int DesignContextId { get; }

        public int SourceSubstituteId { get; }

        public int SourceDesignContextId { get; }
    }
}
