using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Optimization;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization
{
	internal static partial class OptimizationModelPreparator
	{
		private static List<Work> GetFlexLinkGroupExtensionWorks(Work[] group)
		{
			HashSet<Work> hashSetGroup = group.ToHashSet();
			//Собираем всех отосительных
			List<Work> connectedWorks = group.FlattenManyUnique(x => 
				x.Get().Flat().Soft().Links().SelectMany(y => y), x => x.Guid).ToList();
			//Сбор исключений которые с нулем и отосительных к ним так же
			var zeroExcepted = connectedWorks.Where(x => x.Get().Flat().Links().Count() == 1).ToHashSet();
			// Peel off chains layer by layer: a work with two links, at most one of which leads to
			// a work not yet set aside, is a dead end once its neighbour is set aside. Repeat
			// until a pass adds nothing.
			while (true)
			{
				//Берем нормальные выполнения у которых одна связь и та с исключением
				Work[] works = connectedWorks.Except(zeroExcepted).Where(x => x.Get().Flat().Links().Count() == 2 
					&& x.Get().Flat().LinkedWorks().Except(zeroExcepted).Count() <= 1).ToArray();
				if (works.Length == 0)
					break;
				zeroExcepted.AddRange(works);
			}
			//Берем обработанные работы без исключений и их отосительные
			List<Work> processedWorks = connectedWorks.Except(zeroExcepted).ToList();
			//Список для не исключеня
			List<Work> choosed = new List<Work>();
			// Each pass takes the sub-cluster of the first remaining work and removes it from the
			// list, so every pass shrinks the list and the loop ends.
			while (processedWorks.Count > 0)
			{
				Work item = processedWorks.First();
				//Собираем кластер работы
				HashSet<Work> itemSubClaster = item.FlattenManyUnique(x => 
					x.Get().Flat().LinkedWorks().Except(hashSetGroup), x => x.Guid).ToHashSet();
				//Убираем обработанное
				processedWorks.RemoveAll(x => itemSubClaster.Contains(x));
				// Works in the group that this sub-cluster links to. If they all come down to a
				// single group work, the sub-cluster hangs off one point and cannot lie between a
				// predecessor and a successor, so all of it is set aside.
				var selfLinks = itemSubClaster.SelectMany(x => x.Get().Flat().LinkedWorks()).Where(x => hashSetGroup.Contains(x)).Distinct().ToArray();
				if (selfLinks.Distinct().Count() == 1)
				{
					//Работа и отосительные стоят в ряд исключаем их
					zeroExcepted.AddRange(itemSubClaster);
					continue;
				}
				
				//Отосительные родители
				var parentsInHardGroup = itemSubClaster.SelectMany(x => x.Get().Parent().Flat().LinkedWorks()).Where(x => hashSetGroup.Contains(x)).Distinct().ToArray();
				//Отосительные дети
				var childInHardGroup = itemSubClaster.SelectMany(x => x.Get().Child().Flat().LinkedWorks()).Where(x => hashSetGroup.Contains(x)).Distinct().ToArray();
				//При Исключение наличия родителей или детей просто включаем все что есть в группу к исключению
				if (parentsInHardGroup.Length == 0 || childInHardGroup.Length == 0)
				{
					zeroExcepted.AddRange(itemSubClaster);
					continue;
				}
				
				//Собираем подгруппы родителей
				HashSet<Work> subColectionGroupOfParent = parentsInHardGroup.SelectMany(parent => parent.FlattenManyUnique(x => x.Get().Child().Flat().LinkedWorks(), x => x.Guid)).Where(x => itemSubClaster.Contains(x)).ToHashSet();
				
				//Вычисляем ведущие вниз колонки
				var goDown = childInHardGroup.SelectMany(child => child.FlattenManyUnique(x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid)).Where(x => itemSubClaster.Contains(x)).Distinct().Where(x => subColectionGroupOfParent.Contains(x)).ToArray();
				// goDown keeps only sub-cluster works reachable downward from a group parent and
				// upward from a group child, that is the works lying on a path between them.
				if (goDown.Length == 0)
				{
					//При исключении ведущих вниз колонок то все в подгруппу к исключению
					zeroExcepted.AddRange(itemSubClaster);
					continue;
				}
				choosed.AddRange(goDown);
				// The rest of the sub-cluster is set aside; only the works on that path are
				// returned.
				zeroExcepted.AddRange(itemSubClaster.Except(goDown));
			}
			return choosed;

		}
		private static List<Work[]> SplitHardLinkedGroupOfWork(IEnumerable<Work> works)
		{
			var hardLinkedWorks = works.SelectMany(x => x.Get().Flat().Hard().Links()).SelectMany(x => x).Distinct().ToHashSet();
			List<Work[]> all = new List<Work[]>();
			// Each pass removes a whole hard-linked component, so every hard-linked work ends up
			// in exactly one group.
			while (hardLinkedWorks.Count > 0)
			{
				var group = hardLinkedWorks.First().FlattenManyUnique(x => x.Get().Flat().Hard().Links().SelectMany(y => y), x => x.Guid).Distinct().ToArray();
				all.Add(group);
				group.Iter(x => hardLinkedWorks.Remove(x));
			}
			return all;
		}
	}
}
