/*
 * Derives from DataExchangeNameObject and adds a comment, the integer ids of a scheme's stages and
 * its transitions. Both lists are filled through internal accessors and read through read-only
 * views built once in the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeSchemeStages : DataExchangeNameObject
    {
        private readonly List<int> _stageIds = new List<int>();
        /// <summary>
        /// Transitions carry their own from and to stage ids and are stored apart from _stageIds.
        /// </summary>
        private readonly List<DataExchangeSchemeTransition> _transitions = new List<DataExchangeSchemeTransition>();

        internal DataExchangeSchemeStages()
        {
            this.StageIds = _stageIds.AsReadOnly();
            this.Transitions = _transitions.AsReadOnly();
        }

        public string Comment { get; internal set; }

        public ReadOnlyCollection<int> StageIds { get; }

        public ReadOnlyCollection<DataExchangeSchemeTransition> Transitions { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetStageIds()
        {
            return _stageIds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeSchemeTransition> GetTransitions()
        {
            return _transitions;
        }
    }
}
