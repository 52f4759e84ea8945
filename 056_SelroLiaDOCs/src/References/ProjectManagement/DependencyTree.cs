/*
 * Keeps one TaskWrapper per project element Guid, so scheduling code shifts dates on shared
 * wrappers rather than on the elements, then writes the modified wrappers back in one save set.
 * CreateWrapper builds wrappers from an element, or from a Guid resolved through the lookup
 * delegate given to the constructor. Wrappers call back into the tree to reach their parent and
 * project, so each Guid maps to a single wrapper. SaveChanges turns AllowModifyElements off while
 * it writes, so any wrapper setter that tries to mark itself modified during that phase throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ProjectManagement
{
	internal class DependencyTree
	{
		public DependencyTree(Func<Guid, ProjectElement> findProjectElement)
		{
			if (findProjectElement == null)
				throw new ArgumentNullException(nameof(findProjectElement));

			AllowModifyElements = true;
			_cache = new Dictionary<Guid, TaskWrapper>();
			_findProjectElement = findProjectElement;
		}

		public bool AllowModifyElements {get; private set;}

		public TaskWrapper CreateWrapper(ProjectElement element)
		{
			if (element == null)
				return null;

			lock (_cache)
			{
                // A cached wrapper is returned as it is, even when element is a different instance
                // with the same Guid, so its dates stay those read when it was first created.
                if (_cache.TryGetValue(element.SystemFields.Guid, out TaskWrapper result))
                {
                    return result;
                }

                else
			    	return CreateTaskWrapper(element);
            }
		}

		public TaskWrapper CreateWrapper(Guid element)
		{
			lock (_cache)
			{
				if (_cache.TryGetValue(element, out TaskWrapper result))
				{
					return result;
				}

				// The lookup delegate is called only on a cache miss. If it returns null, null
				// comes back and nothing is cached, so the next call for that Guid looks it up
				// again.
				return CreateTaskWrapper(_findProjectElement(element));
			}
		}

		private TaskWrapper CreateTaskWrapper(ProjectElement element)
		{
			if (element == null)
				return null;

			// Project elements get a ProjectWrapper over the actual Project, and every other
			// element gets a plain TaskWrapper.
			TaskWrapper result =
				element.Class.IsProject
					? new ProjectWrapper(element.GetActual() as Project, this)
					: new TaskWrapper(element.GetActual(), this);

			_cache.Add(element.SystemFields.Guid, result);
			return result;
		}

		internal void SaveChanges(Action<string> reportProcessState = null)
		{
			TaskWrapper[] elements = _cache.Values.Where(e => e.Modified).ToArray();

			try
			{
				// While this is false, the wrappers' Modified setter throws
				// InvalidOperationException. The finally block switches it back on even when a
				// save fails.
				AllowModifyElements = false;
				using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
				{
					foreach (TaskWrapper element in elements)
					{
						if (reportProcessState != null)
							reportProcessState(String.Format(Texts.ObjectSaving, element.Name));

						element.SaveChanges(saveSet);
					}

					// Commits the changes queued by every modified wrapper together, after all of
					// them have been added to the set.
					saveSet.EndChanges();
				}
			}
			finally
			{
				AllowModifyElements = true;
			}
		}

		internal IEnumerable<ProjectElement> GetModifiedElements()
		{
			// Lazy query: it reads the cache each time it is enumerated, not when this method is
			// called.
			return _cache.Values.Where(o => o.Modified).Select(o => o.Task);
		}

		private Dictionary<Guid, TaskWrapper> _cache;
		private Func<Guid, ProjectElement> _findProjectElement;
	}
}
