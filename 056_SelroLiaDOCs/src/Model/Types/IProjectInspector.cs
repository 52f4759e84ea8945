/*
 * Contract through which a project check reports progress and status text, tests collisions with
 * CanAddCollision and adds arrays of them under a cancellation token.
 */
using System.Threading;

using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.Model.Types
{
	public interface IProjectInspector
	{
		void SetProgress(int current, int maximum);

		void AddCollision(Collision[] collision, CancellationToken operationToken);

		void SetStatusText(string text, bool highlight);

		bool CanAddCollision(Collision collision);
	}
}
