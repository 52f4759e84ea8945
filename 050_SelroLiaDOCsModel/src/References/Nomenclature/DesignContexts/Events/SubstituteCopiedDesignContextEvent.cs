namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    /// <summary>
    /// A substitute was copied from a source design context; SubstituteId and DesignContextId
    /// describe the result.
    /// </summary>
    internal sealed class SubstituteCopiedDesignContextEvent : DesignContextEvent
    {
        public SubstituteCopiedDesignContextEvent(int substituteId, int designContextId, int sourceSubstituteId, int sourceDesignContextId)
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
