namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    /// <summary>
    /// A substitute's changes were applied in a design context.
    /// </summary>
    internal sealed class SubstituteAppliedDesignContextEvent : DesignContextEvent
    {
        public SubstituteAppliedDesignContextEvent(int substituteId, int designContextId)
        {
            SubstituteId = substituteId;
            DesignContextId = designContextId;
        }

        public int SubstituteId { get; }

        public int DesignContextId { get; }
    }
}
