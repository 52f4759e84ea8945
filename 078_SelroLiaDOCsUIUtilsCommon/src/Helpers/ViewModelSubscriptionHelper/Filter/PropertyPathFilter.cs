using System;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter
{
	public class PropertyPathFilter : IPropertyPathFilter
	{
		public readonly FilterPropertyPath FilterPath;
		private readonly bool _variableLength;
		/// <summary>
		/// Number of filter nodes that must line up with a path node; repeat nodes may match zero
		/// times, so they are not counted.
		/// </summary>
		private readonly int _repeatCorrectedLenght;

		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter.PropertyPathFilter"/>.
		/// </summary>
		public PropertyPathFilter(FilterPropertyPath filterPath)
		{
			FilterPath = filterPath;
			_variableLength = filterPath.Path.Any(x => x.NodeType == PathNodeType.Any || x.NodeType == PathNodeType.AnyWithChildren || x.NodeType == PathNodeType.Repeat);
			// For example Root.(Items.[*]).Name has 4 nodes and one repeat, giving 3.
			_repeatCorrectedLenght = filterPath.Path.Count - filterPath.Path.Count(x => x.NodeType == PathNodeType.Repeat);
		}

		/// <inheritdoc />
		public bool IsMatch(PropertyPath path)
		{
			// A path with a collected object never matches.
			if (path.IsAlive == false)
			{
				return false;
			}

			// Without wildcards or repeats the lengths must be equal; a filter with a repeat may
			// match paths of other node counts.
			if (path.Path.Count != this.FilterPath.Path.Count && this._variableLength == false)
			{
				return false;
			}

			if (path.Path.Count < this._repeatCorrectedLenght)
			{
				return false;
			}

			// Only an Any node lets path nodes remain after the filter's last node; a filter with
			// repeats alone has to take the whole path.
			int matched = Match(path, 0, this.FilterPath, 0, false);
			bool isMatch = matched == path.Path.Count || (matched >= 0 && this.FilterPath.Path.Any(x => x.NodeType == PathNodeType.Any || x.NodeType == PathNodeType.AnyWithChildren));
			return isMatch;
		}

		// Принимаем описание от родителя, если не подходит, возвращаем -1
		// Если пришли к тому что у нас не осталось фильтров а путь есть успешно возвращаем путь иначе -1
		private static int Match(PropertyPath path, int pathStartIndex, FilterPropertyPath filter, int filterStartIndex, bool partial)
		{
			int index = pathStartIndex;
			int j = filterStartIndex;

			for (; j < filter.Path.Count && index < path.Path.Count; j++, index++)
			{
				var pathNode = path.Path[index];
				var filterNode = filter.Path[j];

				// Если типы не совпадают, то проверяем можно ли внести частичную поправку.
				if (!pathNode.ElemenType.IsInherit(filterNode.ElemenType))
				{
					switch (filterNode.NodeType)
					{
					// Any* пропустят все. Repeat приведет к пропуску всех несоответствий типов.
					case PathNodeType.Any:
					case PathNodeType.AnyWithChildren:
						break;
					case PathNodeType.Repeat:
						break;
					// А во всех остальных случаях, типы должны совпадать или хотя бы совместимы по наследованию.
					default:
						// When the declared types differ, the runtime type of the live item may
						// still satisfy the filter.
						bool isValidNaming = pathNode.Item != null && pathNode.Item.GetType().IsInherit(filterNode.ElemenType);

						if (!isValidNaming)
						{
							return -1;
						}

						break;
					}
				}

				bool success = false;
				switch (filterNode.NodeType)
				{
				// Тут всё просто одинаковые типы нода и сравнение по имени свойства (если свойство).
				case PathNodeType.Root:
				case PathNodeType.CollectionItem:
					success = filterNode.NodeType == pathNode.NodeType;
					break;
				case PathNodeType.Property:
					success = filterNode.NodeType == pathNode.NodeType && filterNode.PropertyName == pathNode.PropertyName;
					break;
				// Any всегда может.
				case PathNodeType.Any:
				case PathNodeType.AnyWithChildren:
					success = true;
					break;
				// Тут самое сложное
				case PathNodeType.Repeat:
					success = true;

					int deep;
					// The nested match starts at filter index 1 to skip the root of the repeat
					// body; a pass that consumes nothing ends the loop, so the repeat may match
					// zero times.
					while ((deep = Match(path, index, filterNode.Path, 1, true)) > 0)
					{
						index += deep;
					}

					// Undoes the loop increment so the next filter node starts on the first path
					// node the repeat did not consume.
					index--; // что бы вернулся на шаг в цикле.
					break;
				default:
					throw new ArgumentOutOfRangeException();
				}

				// Если выше настал фейл, значит данный путь невозможен.
				if (!success)
				{
					return -1;
				}
			}

			// Если обошли все пути и фильтров ещё больше. - fail
			if (!partial && j < filter.Path.Count)
			{
				return -1;
			}

			// The count of consumed nodes; for a whole path the caller compares it with the
			// path's length.
			return index - pathStartIndex;
		}
	}
}
