/*
 * Releases check-outs on objects in one or more references with a single packet call. Run merges
 * the object ids of all entries by reference id, so entries for the same reference share one set
 * and duplicate ids collapse. It then passes the packet to the gateway. The action is visible,
 * with a caption that names the references.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Res = SelroLia.DOCs.DatabaseToolkit.Properties.Resources;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Действие, отменяющее захват одной ил несколько ссылок.
	/// </summary>
	public class UndoCheckOutAction : SetupAction
	{
		public UndoCheckOutAction(List<UndoCheckOutInfo> references)
		{
			_references = references;
		}


		protected override void Run(DatabaseSession session)
		{
			DesktopUndoCheckOutGateway context = new DesktopUndoCheckOutGateway(Database, DefaultSession);
			PacketOperationInfo packet = new PacketOperationInfo();
			foreach (UndoCheckOutInfo info in _references)
			{
				if (!packet.Objects.TryGetValue(info.ReferenceID, out HashSet<int> ids))
					packet.Objects.Add(info.ReferenceID, ids = new HashSet<int>());
				ids.UnionWith(info.Objects.Select(o => o.Id));
			}

			context.UndoCheckOut(packet);
		}


		public override string ToString()
		{
			// A single entry gives the singular caption followed by its name; otherwise the plural
			// caption lists all names joined by commas.
			if (_references.Count == 1)
				return Res.UndoCheckOutForReference + " " + _references[0].ReferenceCaption;
			else
				return Res.UndoCheckOutForReferences + " " + string.Join(", ", _references.Select(info => info.ReferenceCaption));
		}


		public override bool Visible { get { return true; } }


		private List<UndoCheckOutInfo> _references;
	}
}
