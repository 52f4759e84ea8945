/*
 * Defines a bit-flag set of maintenance tasks for data-contract serialization, where each single
 * task takes its own power of two so tasks combine with bitwise OR.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.ServerConfig
{
    [DataContract]
    [Serializable]
    [Flags]
    public enum TaskType
    {
        /// <summary>
        /// Zero is the empty set; for example, Backup | Shrink is 5, and OverAll is 63, with all
        /// six task bits set.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        Backup = 1,
        [EnumMember]
        RegenerateIndexes = 2,
        [EnumMember]
        Shrink = 4,
        [EnumMember]
        RefreshAccesses = 8,
        [EnumMember]
        DisableUnusedIndexes = 16,
        [EnumMember]
        GatherStatistics = 32,
        /// <summary>Every task: they run at 02:00 on the chosen days.</summary>
        [EnumMember]
        OverAll = Backup | RegenerateIndexes | Shrink | RefreshAccesses | DisableUnusedIndexes | GatherStatistics
    }
}
