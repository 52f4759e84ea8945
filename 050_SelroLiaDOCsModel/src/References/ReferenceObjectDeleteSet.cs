using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Desktop;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Deletes several objects: each is checked and deleted as <see cref="ReferenceObject.Delete"/>
	/// does; saved objects of references with a desktop can instead be taken from the server for
	/// deletion.
	/// </summary>
	internal static class ReferenceObjectDeleteSet
	{
		public static void Delete(IEnumerable<ReferenceObject> objects)
		{
			if (objects == null)
				return;

			foreach (var referenceObject in objects.Where(o => o != null).ToList())
				referenceObject.Delete();
		}

		public static async ValueTask DeleteAsync(IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			if (objects == null)
				return;

			foreach (var referenceObject in objects.Where(o => o != null).ToList())
				await referenceObject.DeleteAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Saved objects of references with a desktop are checked out for deletion (the copies are
		/// returned); the others are deleted.
		/// </summary>
		public static List<ReferenceObject> DeleteDesktopObjects(IEnumerable<ReferenceObject> objects)
		{
			var (desktopObjects, otherObjects) = Split(objects);

			Delete(otherObjects);

			if (desktopObjects.Count == 0)
				return new List<ReferenceObject>();

			return Desktop.Desktop.CheckOut(desktopObjects, true).OfType<ReferenceObject>().ToList();
		}

		public static async ValueTask<List<ReferenceObject>> DeleteDesktopObjectsAsync(IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			var (desktopObjects, otherObjects) = Split(objects);

			await DeleteAsync(otherObjects, token).ConfigureAwait(false);

			if (desktopObjects.Count == 0)
				return new List<ReferenceObject>();

			var result = await Desktop.Desktop.CheckOutAsync(desktopObjects, true, null, token).ConfigureAwait(false);
			return result.OfType<ReferenceObject>().ToList();
		}

		private static (List<DesktopObject> DesktopObjects, List<ReferenceObject> OtherObjects) Split(IEnumerable<ReferenceObject> objects)
		{
			var desktopObjects = new List<DesktopObject>();
			var otherObjects = new List<ReferenceObject>();

			foreach (var referenceObject in objects ?? Enumerable.Empty<ReferenceObject>())
			{
				if (referenceObject == null)
					continue;

				if (referenceObject.Reference.ParameterGroup.SupportsDesktop && !referenceObject.IsAdded)
					desktopObjects.Add(referenceObject);
				else
					otherObjects.Add(referenceObject);
			}

			return (desktopObjects, otherObjects);
		}
	}
}
