/*
 * Immutable pair of an object id and a stage id, with both shown in the debugger.
 */
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference {
	[DebuggerDisplay("Object:{ObjectId} Stage:{StageId}")]
	internal readonly struct IdWithStageData {
		public readonly int ObjectId;
		public readonly int StageId;

		public IdWithStageData(int objectId, int stageId) {
			ObjectId = objectId;
			StageId = stageId;
		}
	}
}
