/*
 * Parameters of an access-rights refresh task: its kind, the command, user, stage, reference,
 * objects and users it targets, and whether objects are loaded.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    public class AccessRightsTaskParams : ServerTaskParams
    {
        public AccessRightsTaskKind TaskKind { get; set; }

        public AccessCommandId CommandID { get; set; } = AccessCommandId.Any;
        public int UserID { get; set; }
        public int StageID { get; set; }
        public int ReferenceID { get; set; }
        /// <summary>
        /// Defaults to the single value -1; Equals compares this set, while GetHashCode uses only
        /// its count.
        /// </summary>
        public HashSet<int> ObjectIDs { get; set; } = new HashSet<int> { -1 };
        public List<int> UserIDs { get; set; } = new List<int>();

        public int WithObjects { get; set; } = 0;

        public AccessRightsTaskParams()
        {
        }

        public AccessRightsTaskParams(int rating = 1) : base(rating)
        { }

        public override string ToString()
        {
            return $"{TaskKind} {CommandID} {ReferenceID} {WithObjects} (user:{UserID} obj:{ObjectIDs} stage:{StageID})";
        }
    }
}
