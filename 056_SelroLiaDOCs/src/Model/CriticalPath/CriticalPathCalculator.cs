/*
 * Finds a project's critical path with a forward and a backward pass over its task network.
 * CalcCriticalPath flattens the project's elements, and PrepareDependencies turns the dependency
 * service's links into master-to-slave edges. PrepareStartEndTasks then gives the network one
 * source and one sink, adding zero-length tasks when needed. CalcMinTimes pushes earliest start
 * times forward from the project start date, and CalcMaxTimes pulls latest start times back from
 * the sink. Tasks whose two times match form the path, and the edge dictionaries pass between the
 * steps as out and ref parameters, rebuilt whenever edges are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.CriticalPath
{
    public static class CriticalPathCalculator
    {
        /// <summary>
        /// Returns the zero-slack project elements and the stored dependencies joining two of them;
        /// added start and end tasks have no entry in peDict or allDepDict, so they never appear in
        /// the result.
        /// </summary>
        public static (ProjectElement[] ChildProjectElement, IDependency[] Dependencies)? CalcCriticalPath(Project project)
        {
            var allElementsArr = project.Children.RecursiveLoad().OfType<ProjectElement>().ToArray();
            var peDict = allElementsArr.ToDictionary(x => x.SystemFields.Guid);
            // Durations are held as ticks, so each becomes a TimeSpan; these keys also define
            // which tasks take part in every later step.
            var workDict = allElementsArr.ToDictionary(x => x.SystemFields.Guid, x => TimeSpan.FromTicks(x.Duration.Value));
            
            PrepareDependencies(project, workDict.Keys.ToArray(), out var depDict, out var allDepDict, out var fromDepDict, out var toDepDict);
            // Must follow PrepareDependencies, since it reads the index dictionaries, may replace
            // them, and may add entries to workDict and depDict.
            PrepareStartEndTasks(workDict, depDict, ref toDepDict, out var startTask, ref fromDepDict, out var endTask);

            var minTimes = CalcMinTimes(project, startTask, fromDepDict, depDict, workDict);
            var maxTimes = CalcMaxTimes(endTask, minTimes, toDepDict, depDict, workDict);
            // Slack per task is latest start minus earliest start, e.g. 0 on the critical path, or
            // 2 days for a task that can slip two days without moving the end.
            var timeDepsDict = workDict.Keys.ToDictionary(x => x, x => maxTimes[x] - minTimes[x]);
            
            var criticalPath = timeDepsDict.Where(x => x.Value == TimeSpan.Zero).Select(x => x.Key).ToHashSet();
            // Keeps only edges whose both ends have zero slack, using the same (master, slave) key
            // order as allDepDict.
            var depKeys = criticalPath.SelectMany(x => (fromDepDict.GetDictValueOrDefault(x) ?? Array.Empty<Guid>()).Select(y => (x, y))).Where(x => criticalPath.Contains(x.Item2)).ToArray();
            
            // Added start and end guids find nothing in peDict and are dropped here.
            var elements = criticalPath.Select(x => peDict.GetDictValueOrDefault(x)).SkipNulls().ToArray();
            var deps = depKeys.Select(x => allDepDict.GetDictValueOrDefault(x)).SkipNulls().ToArray();

            return (elements, deps);
        }

        /// <summary>
        /// Backward pass: from the sink's earliest start, finds each task's latest start that still
        /// keeps every successor on time, keeping the smallest value when several successors
        /// constrain the same master.
        /// </summary>
        private static Dictionary<Guid, DateTime> CalcMaxTimes(Guid endTask, Dictionary<Guid, DateTime> minTimes, Dictionary<Guid, Guid[]> toDepDict, Dictionary<(Guid, Guid), (DependencyType Type, TimeSpan? Delay)> depDict, Dictionary<Guid, TimeSpan> workDict)
        {
            var times = new Dictionary<Guid, DateTime>();
            // Pinning the sink's latest start to its earliest start gives it zero slack, so the
            // path always ends there.
            times.Add(endTask, minTimes[endTask]);
            var queue = new[] {endTask};

            while (queue.Length > 0)
            {
                foreach (var slave in queue)
                {
                    var slaveTime = times[slave];
                    foreach (var master in toDepDict.GetOrAdd(slave, () => Array.Empty<Guid>()))
                    {
                        var (depType, delay) = depDict[(master, slave)];
                        // For FinishToStart the master must finish before the slave starts, so its
                        // latest start is slave start minus master duration; for StartToStart it
                        // may start no later than the slave; a delay moves both earlier.
                        var time = depType switch
                        {
                            DependencyType.FinishToStart => slaveTime - workDict[master],
                            DependencyType.StartToStart => slaveTime,
                            _ => throw new ArgumentOutOfRangeException()
                        };

                        if (delay is not null)
                        {
                            time -= delay.Value;
                        }

                        if (times.TryGetValue(master, out var existTime))
                        {
                            if (time < existTime)
                            {
                                times[master] = time;
                            }
                        }
                        else
                        {
                            times[master] = time;
                        }
                    }
                }

                // The next level is every master of the current level, duplicates included. A task
                // is propagated again each time it is reached, so tighter values still flow back.
                // The loop ends only after reaching tasks with no masters, which needs an acyclic
                // graph.
                queue = queue.SelectMany(x => toDepDict.GetOrAdd(x, () => Array.Empty<Guid>())).ToArray();
            }

            return times;
        }

        /// <summary>
        /// Forward pass: from the project start date, finds each task's earliest start as the
        /// latest time allowed by all its masters, visiting tasks level by level along fromDepDict.
        /// </summary>
        private static Dictionary<Guid, DateTime> CalcMinTimes(Project project, Guid startTask, Dictionary<Guid, Guid[]> fromDepDict, Dictionary<(Guid Master,Guid Slave), (DependencyType Type, TimeSpan? Delay)> depDict, Dictionary<Guid, TimeSpan> workDict)
        {
            var times = new Dictionary<Guid, DateTime>();
            // The source task starts exactly at the project start date.
            times.Add(startTask, project.StartDate.Value);
            var queue = new[] {startTask};

            while (queue.Length > 0)
            {
                foreach (var master in queue)
                {
                    var masterTime = times[master];
                    foreach (var slave in fromDepDict.GetOrAdd(master, () => Array.Empty<Guid>()))
                    {
                        var (depType, delay) = depDict[(master, slave)];
                        // Example: a master starting at S, lasting 2 days, with a 1-day delay,
                        // gives the slave S+3 days under FinishToStart and S+1 day under
                        // StartToStart.
                        var time = depType switch
                        {
                            DependencyType.FinishToStart => masterTime + workDict[master],
                            DependencyType.StartToStart => masterTime,
                            _ => throw new ArgumentOutOfRangeException()
                        };

                        if (delay is not null)
                        {
                            time += delay.Value;
                        }

                        // When several masters feed one slave the maximum wins, because the slave
                        // must wait for all of them.
                        if (times.TryGetValue(slave, out var existTime))
                        {
                            if (time > existTime)
                            {
                                times[slave] = time;
                            }
                        }
                        else
                        {
                            times[slave] = time;
                        }
                    }
                }

                // Same level-by-level advance as the backward pass, following slaves instead of
                // masters.
                queue = queue.SelectMany(x => fromDepDict.GetOrAdd(x, () => Array.Empty<Guid>())).ToArray();
            }

            return times;
        }

        /// <summary>
        /// A single masterless task becomes the start; otherwise a new zero-duration task is added
        /// with a FinishToStart link to every masterless task. The end is chosen the same way from
        /// tasks with no slaves.
        /// </summary>
        private static void PrepareStartEndTasks(Dictionary<Guid, TimeSpan> workDict, Dictionary<(Guid Master,Guid Slave), (DependencyType Type, TimeSpan? Delay)> depDict, ref Dictionary<Guid, Guid[]> toDepDict, out Guid startTask, ref Dictionary<Guid, Guid[]> fromDepDict, out Guid endTask)
        {
            // Lambdas cannot capture ref parameters, hence the local copy; GetOrAdd also fills in
            // empty arrays for tasks with no edges.
            var to = toDepDict;
            var tasksWithoutMasters = workDict.Keys.Where(x => to.GetOrAdd(x, () => Array.Empty<Guid>()).Length == 0).ToArray();

            if (tasksWithoutMasters.Length == 1)
            {
                startTask = tasksWithoutMasters[0];
            }
            else
            {
                // Also taken when every task has a master, leaving the new start without links.
                startTask = Guid.NewGuid();
                workDict.Add(startTask, TimeSpan.Zero);
                foreach (var slave in tasksWithoutMasters)
                {
                    depDict.Add((startTask, slave), (DependencyType.FinishToStart, null));
                }

                // Indexes are rebuilt so the end search below sees the new start task as a master.
                RegenerateDepIndexes(depDict, out fromDepDict, out toDepDict);
            }

            var from = fromDepDict;
            var tasksWithoutSlaves = workDict.Keys.Where(x => from.GetOrAdd(x, () => Array.Empty<Guid>()).Length == 0).ToArray();
            if (tasksWithoutSlaves.Length == 1)
            {
                endTask = tasksWithoutSlaves[0];
                return;
            }

            endTask = Guid.NewGuid();
            workDict.Add(endTask, TimeSpan.Zero);
            foreach (var master in tasksWithoutSlaves)
            {
                depDict.Add((master, endTask), (DependencyType.FinishToStart, null));
            }
            // Rebuilt again so both passes see the links into the new end task.
            RegenerateDepIndexes(depDict, out fromDepDict, out toDepDict);
        }

        /// <summary>
        /// Builds depDict and allDepDict keyed by (master, slave) from every link touching a task,
        /// keeping only the timed link types. Links with either end outside allWorksArr are then
        /// dropped, and the adjacency indexes are derived.
        /// </summary>
        public static void PrepareDependencies(Project project, Guid[] allWorksArr, out Dictionary<(Guid Master, Guid Slave), (DependencyType Type, TimeSpan? Delay)> depDict, out Dictionary<(Guid Master, Guid Slave), IDependency> allDepDict, out Dictionary<Guid, Guid[]> fromDepDict, out Dictionary<Guid, Guid[]> toDepDict)
        {
            // Delay is null when the link does not use one; projects planned in days convert a
            // step count through the project's step unit, others use the stored minimum delay.
            TimeSpan? GetDependencyDelay(IDependency dependency)
            {
                if (!dependency.UseDelay)
                    return null;
                
                if (project.PlanInDays.Value)
                    return PlanInStepWorktimeCalculator.FromSteps(dependency.MinDelayInStep, project.PlanStepUnit);
                
                return dependency.MinDelay;
            }

            depDict = new();
            allDepDict = new();
            
            foreach (var work in allWorksArr)
            {
                var deps = project.ProjectManager.DependencyService.GetDependencies(work, null, DependenciesCollection.MasterAndSlaveTaskOperator.Or).ToArray();
                foreach (var dep in deps)
                {
                    switch (dep.Type)
                    {
                        // These link types are left out of the timing.
                        case DependencyType.FinishToFinish:
                        case DependencyType.ParentToChild:
                        case DependencyType.Synchronization:
                            break;
                        case DependencyType.FinishToStart:
                        case DependencyType.StartToStart:
                            var masterSlave = (dep.MasterTask, dep.SlaveTask);
                            depDict.Add(masterSlave, (dep.Type, GetDependencyDelay(dep)));
                            allDepDict.Add(masterSlave, dep);
                            break;
                        case DependencyType.StartToFinish:
                            // StartToFinish is stored reversed, as a FinishToStart edge from the
                            // slave task to the master task with the same delay.
                            var slaveMaster = (dep.SlaveTask, dep.MasterTask);
                            depDict.Add(slaveMaster, (DependencyType.FinishToStart, GetDependencyDelay(dep)));
                            allDepDict.Add(slaveMaster, dep);
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // Removal waits for a separate list because a dictionary cannot be changed while its
            // keys are being enumerated.
            var tasksHs = allWorksArr.ToHashSet();
            var deletingKeys = new List<(Guid Master, Guid Slave)>();
            foreach (var key in allDepDict.Keys)
            {
                if (!tasksHs.Contains(key.Master) || !tasksHs.Contains(key.Slave))
                {
                    deletingKeys.Add(key);
                }
            }
            
            foreach (var key in deletingKeys)
            {
                depDict.Remove(key);
                allDepDict.Remove(key);
            }

            RegenerateDepIndexes(depDict, out fromDepDict, out toDepDict);
        }
        

        /// <summary>
        /// Builds from, mapping each master to its slaves, and to, mapping each slave to its
        /// masters; tasks with no edges get no entry.
        /// </summary>
        public static void RegenerateDepIndexes(Dictionary<(Guid Master, Guid Slave), (DependencyType Type, TimeSpan? Delay)> dependencies, out Dictionary<Guid, Guid[]> @from, out Dictionary<Guid, Guid[]> to)
        {
            from = dependencies.Keys.GroupBy(x => x.Master).ToDictionary(x => x.Key, x => x.Select(y => y.Slave).ToArray());
            to = dependencies.Keys.GroupBy(x => x.Slave).ToDictionary(x => x.Key, x => x.Select(y => y.Master).ToArray());
        }
    }
}
