namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    /// <summary>
    /// An original object got a substitute in a design context when the substitute was saved.
    /// </summary>
    internal sealed class OriginalSubstitutedDesignContextEvent : DesignContextEvent
    {
        public OriginalSubstitutedDesignContextEvent(int substituteId, int designContextId, int originalId)
        {
            SubstituteId = substituteId;
            DesignContextId = designContextId;
            OriginalId = originalId;
        }

        public int SubstituteId { get; }

        public int DesignContextId { get; }

        public int OriginalId { get; }
    }
}
