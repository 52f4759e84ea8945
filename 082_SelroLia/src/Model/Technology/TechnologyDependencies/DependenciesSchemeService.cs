/*
 * Builds and lays out a network diagram (scheme) of the dependencies between technology elements.
 * CreateNetGraph runs the work inside a save set: it fills empty vertices, collects every
 * dependency edge, rejects graphs with cycles, brings the existing scheme's shapes and connectors
 * in line with the current vertices and edges, places the shapes in topological order, and then
 * adds finish-to-start links between neighbouring columns. Shapes and connectors pass between
 * these steps in two dictionaries, one keyed by vertex Guid and one by edge Guid. SyncronizeScheme
 * fills both, and the later steps only read them, so this order of calls is required.
 * Start-to-start and finish-to-finish edges get no connector; they only give a shape the same
 * position as its source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Schemes.Scheme;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;
using Point = SelroLia.DOCs.Model.Schemes.Scheme.Point;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    public class DependenciesSchemeService : IDependenciesSchemeService
    {
        private readonly ServerConnection _connection;
        private readonly GraphService _graphService;
        public DependenciesSchemeService(ServerConnection connection, GraphService graphService)
        {
            _connection = connection;
            _graphService = graphService;
        }
        /// <summary>
        /// Gathers the outgoing dependencies of every vertex into one flat list. It then hands the
        /// vertices and that list to a new EmptyVerticesSearchService; nothing is added to a save
        /// set here.
        /// </summary>
        public void FillEmptyDependencies(ISupportNetGraph supportNetGraphObject)
        {
            ISupportDependencies[] vertices = supportNetGraphObject.GetVertices().ToArray();
            var edges = new List<ITechnologyElementDependency>();
            foreach (ISupportDependencies sd in vertices)
            {
                foreach (ITechnologyElementDependency edge in sd.GetDependencies())
                {
                    edges.Add(edge);
                }
            }
            FillEmptyDependenciesInternal(vertices, edges, new EmptyVerticesSearchService(_connection));
        }
        /// <summary>
        /// Takes the fill service as a parameter instead of creating one, and only forwards the
        /// call to it.
        /// </summary>
        internal void FillEmptyDependenciesInternal(IReadOnlyList<ISupportDependencies> vertices, IList<ITechnologyElementDependency> edges, IFillEmptyVerticesService emptyDependenciesService)
        {
            emptyDependenciesService.FillEmptyVertices(vertices, edges);
        }
        public void CreateNetGraph(ISupportNetGraph supportNetGraphObject)
        {
            // Read before any work starts. Whether the core object was already in edit mode
            // decides two things: whether a failure cancels the save set, and whether the object
            // is reloaded and put back into edit mode afterwards.
            bool changing = supportNetGraphObject.GetCoreObject().Changing;
            using (var saveService = new SaveService(new ReferenceObjectSaveSet()))
            {
                try
                {
                    // The concrete scheme creator, fill service and desktop service are created
                    // here. EndChanges runs only if the whole build finishes without an exception.
                    CreateNetGraphInternal(supportNetGraphObject, saveService, new SchemeObjecelreRio(_connection, saveService), new EmptyVerticesSearchService(_connection), new DesktopService());
                    saveService.EndChanges();
                }
                catch (Exception)
                {
                    // If the caller already had the object in edit mode, the save set is not
                    // cancelled, so the caller's open edit is left alone. The exception is
                    // rethrown in both cases.
                    if (!changing)
                    {
                        saveService.CancelChanges();
                    }

                    throw;
                }
                // After a successful commit, an object that was in edit mode is reloaded and
                // editing is started again, so it shows the saved scheme and stays editable.
                if (changing)
                {
                    supportNetGraphObject.GetCoreObject().Reload();
                    supportNetGraphObject.GetCoreObject().BeginChanges(true);
                }
            }
        }
        internal void CreateNetGraphInternal(ISupportNetGraph supportNetGraphObject, ISaveService saveService, ISchemeObjecelreRio schemeCreator, IFillEmptyVerticesService emptyDependenciesService, IDesktopService desktopService)
        {
            // The graph owner joins the save set before anything changes, including the AddGraph
            // call made later for a new scheme.
            saveService.Add(supportNetGraphObject);
            ISupportDependencies[] vertices = supportNetGraphObject.GetVertices().ToArray();
            var edges = new List<ITechnologyElementDependency>();
            // The edges list is still empty when the fill service runs. Edges are collected only
            // after that step, so the list holds each vertex's dependencies as they stand after
            // filling.
            FillEmptyDependenciesInternal(vertices, edges, emptyDependenciesService);
            foreach (ISupportDependencies sd in vertices)
            {
                foreach (ITechnologyElementDependency edge in sd.GetDependencies())
                {
                    edges.Add(edge);
                }
            }
            // If HasCycles returns any vertices, their ToString values are joined into a message.
            // For vertices A and B, "A=>B=>" is built and TrimEnd turns it into "A=>B". TrimEnd
            // also strips any '=' or '>' characters at the end of the last name.
            IList<ISupportDependencies> cycles = _graphService.HasCycles(vertices);
            if (cycles.Count > 0)
            {
                var cyclesStringBuilder = new StringBuilder();
                foreach (ISupportDependencies cycle in cycles)
                {
                    cyclesStringBuilder.Append(string.Format("{0}=>", cycle));
                }

                throw new InvalidOperationException(Messages.TechnologyNetGraphHasCycles + " " + cyclesStringBuilder.ToString().TrimEnd('=', '>'));
            }
            // Shape width. The layout steps derive their spacing from it: columns and rows are
            // 2*width = 200 apart, and CanDraw gets width/2 = 50 as its radius.
            const int width = 100;
            int color = GetConnectorColor(Color.DarkOrange);
            // Vertex Guid to shape, and edge Guid to connector. SyncronizeScheme fills both;
            // DrawVertices and AddMissingDependenciesFinishToStart look entries up by key, and a
            // missing key throws KeyNotFoundException.
            IDictionary<Guid, ISchemeShape> registeredShapes = new Dictionary<Guid, ISchemeShape>();
            IDictionary<Guid, ISchemeConnector> registeredConnectors = new Dictionary<Guid, ISchemeConnector>();
            IScheme currentScheme = SyncronizeScheme(supportNetGraphObject, schemeCreator, vertices, edges, registeredShapes, registeredConnectors, saveService, desktopService, color, width);
            // Shapes are placed in topological order, so a shape's sources already have their
            // final positions when it is placed. DrawVertices starts at index 1, so the first item
            // in the order keeps the position SyncronizeScheme gave it, which is (0,0).
            ISupportDependencies[] itemsToDraw = _graphService.TopologicalSort(vertices).ToArray();
            DrawVertices(width, itemsToDraw, registeredShapes, registeredConnectors, edges);
            AddMissingDependenciesFinishToStart(schemeCreator, vertices, edges, currentScheme, registeredConnectors, color, registeredShapes);
        }
        /// <summary>
        /// With no scheme yet, this creates one, adds a shape at (0,0) for each vertex, and adds a
        /// detached connector for each edge that is not FinishToFinish or StartToStart. With an
        /// existing scheme, it reconciles the scheme against the current vertices and edges. All
        /// shapes end at (0,0) and all kept or new connectors end detached, ready for the layout
        /// steps.
        /// </summary>
        internal IScheme SyncronizeScheme(ISupportNetGraph supportNetGraphObject, ISchemeObjecelreRio schemeCreator, IReadOnlyList<ISupportDependencies> vertices, IList<ITechnologyElementDependency> edges, IDictionary<Guid, ISchemeShape> registeredShapes, IDictionary<Guid, ISchemeConnector> registeredConnectors, ISaveService saveService, IDesktopService desktopService, int color, int width)
        {
            IScheme currentScheme = supportNetGraphObject.GetNetGraph();
            if (currentScheme == null)
            {
                currentScheme = schemeCreator.CreateScheme(supportNetGraphObject.ToString());
                supportNetGraphObject.AddGraph(currentScheme);
                foreach(ISupportDependencies sd in vertices)
                {
                    ISchemeShape shape = schemeCreator.CreateShape(currentScheme, 0, 0, width, sd.ToString(), sd.Guid);
                    registeredShapes[sd.Guid] = shape;
                }
                foreach (ITechnologyElementDependency edge in edges)
                {
                    if (edge.Type == DependencyType.FinishToFinish || edge.Type == DependencyType.StartToStart)
                    {
                        continue;
                    }

                    ISchemeConnector connector = schemeCreator.CreateConnector(currentScheme, Guid.Empty, Guid.Empty, color, edge);
                    registeredConnectors[edge.Guid] = connector;
                }
            }
            else
            {
                // A shape is kept only if its MappedReferenceObject matches a current vertex.
                // Otherwise it is deleted and removed from the recycle bin. Kept shapes are moved
                // back to (0,0) through ChangePosition, which also adds them to the save set.
                foreach (ISchemeItem item in currentScheme.GetContent())
                {
                    if (!(item is ISchemeShape shape))
                    {
                        continue;
                    }
                    bool toDelete = true;
                    foreach (ISupportDependencies sd in vertices)
                    {
                        if (sd.Guid != item.MappedReferenceObject)
                        {
                            continue;
                        }

                        toDelete = false;
                        break;
                    }
                    if (toDelete)
                    {
                        item.Delete();
                        desktopService.ClearRecycleBin(item);
                        // Only connectors whose EndItem is the deleted shape are removed here.
                        // Other connectors are settled by the connector pass below.
                        foreach (ISchemeConnector connector in currentScheme.GetContent().Where(e => e is ISchemeConnector).OfType<ISchemeConnector>())
                        {
                            if (connector.EndItem != item.Guid)
                            {
                                continue;
                            }

                            ((ISchemeItem)connector).Delete();
                            desktopService.ClearRecycleBin(connector);
                        }

                        continue;
                    }
                    ChangePosition(saveService, shape, 0, 0);
                    registeredShapes[item.MappedReferenceObject] = shape;
                }
                // A vertex that still has no shape gets a new one at (0,0).
                foreach (ISupportDependencies sd in vertices)
                {
                    if (registeredShapes.ContainsKey(sd.Guid))
                    {
                        continue;
                    }

                    ISchemeShape shape = schemeCreator.CreateShape(currentScheme, 0, 0, width, sd.ToString(), sd.Guid);
                    registeredShapes[sd.Guid] = shape;
                }

                // The content is copied with ToList because connectors are deleted inside the
                // loop. Here toDelete becomes true when the connector maps to a current edge that
                // is neither FinishToFinish nor StartToStart. Such a connector is reused, added to
                // the save set and detached, and it skips deletion. Every other connector is
                // deleted and cleared from the recycle bin.
                foreach (ISchemeConnector connector in currentScheme.GetContent().Where(e => e is ISchemeConnector).OfType<ISchemeConnector>().ToList())
                {
                    bool toDelete = false;
                    foreach (ITechnologyElementDependency edge in edges)
                    {
                        if (edge.Guid != connector.MappedReferenceObject)
                        {
                            continue;
                        }
                        if (edge.Type == DependencyType.FinishToFinish)
                        {
                            break;
                        }
                        if (edge.Type == DependencyType.StartToStart)
                        {
                            break;
                        }

                        toDelete = true;
                        registeredConnectors[edge.Guid] = connector;
                        saveService.Add(connector);
                        connector.BeginItem = Guid.Empty;
                        connector.EndItem = Guid.Empty;
                        break;
                    }
                    if (toDelete)
                    {
                        continue;
                    }

                    ((ISchemeItem)connector).Delete();
                    desktopService.ClearRecycleBin(connector);
                }

                // Each finish-to-start dependency of a vertex that still has no connector gets a
                // new detached connector.
                foreach (ISupportDependencies sd in vertices)
                {
                    foreach (ITechnologyElementDependency edge in sd.GetDependencies())
                    {
                        if (registeredConnectors.ContainsKey(edge.Guid) || edge.Type == DependencyType.FinishToFinish || edge.Type == DependencyType.StartToStart)
                        {
                            continue;
                        }

                        ISchemeConnector connector = schemeCreator.CreateConnector(currentScheme, Guid.Empty, Guid.Empty, color, edge);
                        registeredConnectors[edge.Guid] = connector;
                    }
                }
            }

            return currentScheme;
        }
        /// <summary>
        /// For each item after the first, the edges that end at it set a candidate position. A
        /// StartToStart or FinishToFinish edge copies its source's position and stops the scan,
        /// overwriting anything set by earlier edges. A FinishToStart edge takes the source's Y,
        /// keeps X as the largest source.X + 2*width, and attaches the connector. For example, with
        /// a source at (0,0) and width 100, the candidate is (200,0). An item with no incoming
        /// edges starts from (0,0).
        /// </summary>
        private void DrawVertices(int width, ISupportDependencies[] itemsToDraw, IDictionary<Guid, ISchemeShape> registeredShapes, IDictionary<Guid, ISchemeConnector> registeredConnectors, IList<ITechnologyElementDependency> edges)
        {
            for (int i = 1; i < itemsToDraw.Length; i++)
            {
                int maxX = 0;
                int maxY = 0;
                foreach (ITechnologyElementDependency edge in edges)
                {
                    if (edge.ToObject.Guid != itemsToDraw[i].Guid)
                    {
                        continue;
                    }

                    if (edge.Type == DependencyType.StartToStart || edge.Type == DependencyType.FinishToFinish)
                    {
                        ISchemeShape fromShape = registeredShapes[edge.FromObject.Guid];
                        maxY = (int)fromShape.Position.Y;
                        maxX = (int)fromShape.Position.X;
                        break;
                    }
                    else if (edge.Type == DependencyType.FinishToStart)
                    {
                        ISchemeShape fromShape = registeredShapes[edge.FromObject.Guid];
                        maxY = (int)fromShape.Position.Y;
                        maxX = Math.Max(maxX, (int)fromShape.Position.X + 2 * width);
                        ISchemeConnector connector = registeredConnectors[edge.Guid];
                        connector.BeginItem = registeredShapes[edge.FromObject.Guid].Guid;
                        connector.EndItem = registeredShapes[itemsToDraw[i].Guid].Guid;
                    }
                }

                // The candidate moves down in steps of 2*width until no shape lies within 2*radius
                // = 100. For example, if (200,0) is taken, the shape goes to (200,200). Guid.Empty
                // is passed as skip, so the shape being placed also counts from its current
                // position.
                while (!CanDraw(maxX, maxY, registeredShapes, width / 2, Guid.Empty))
                {
                    maxY += 2 * width;
                }

                registeredShapes[itemsToDraw[i].Guid].Position = new Point(maxX, maxY);
            }
        }
        /// <summary>
        /// First builds a finish-to-start adjacency list and attaches each existing finish-to-start
        /// connector. It then groups scheme shapes by X in ascending order. For each pair of
        /// neighbouring columns, every shape in the earlier column gets a new finish-to-start
        /// dependency, with delay 0, to every shape in the next column that it does not already
        /// link to. For example, with columns {A} at X=0 and {B,C} at X=200 and an existing
        /// A-&gt;B, only A-&gt;C is added.
        /// </summary>
        private void AddMissingDependenciesFinishToStart(ISchemeObjecelreRio schemeCreator, ISupportDependencies[] vertices, List<ITechnologyElementDependency> edges, IScheme currentScheme, IDictionary<Guid, ISchemeConnector> registeredConnectors, int dependenciesConnectorColor, IDictionary<Guid, ISchemeShape> registeredShapes)
        {
            var svc = vertices.ToDictionary(sd => sd.Guid, sd => sd);
            var adjacentList = new Dictionary<Guid, HashSet<Guid>>();
            foreach (ISupportDependencies sd in vertices)
            {
                if (!adjacentList.ContainsKey(sd.Guid))
                {
                    adjacentList[sd.Guid] = new HashSet<Guid>();
                }
            }
            foreach (ITechnologyElementDependency edge in edges)
            {
                if (edge.Type != DependencyType.FinishToStart)
                {
                    continue;
                }
                if (adjacentList.TryGetValue(edge.FromObject.Guid, out var hashSet))
                {
                    hashSet.Add(edge.ToObject.Guid);
                }
                else
                {
                    adjacentList[edge.FromObject.Guid] = new HashSet<Guid>() { edge.ToObject.Guid };
                }

                SetDirectionFinishToStart(edge, registeredShapes, registeredConnectors);
            }

            IGrouping<double, ISchemeShape> prevX = null;
            foreach (IGrouping<double, ISchemeShape> itemsWithX in currentScheme.GetContent().OfType<ISchemeShape>().OrderBy(s => s.Position.X).GroupBy(s => s.Position.X))
            {
                if (prevX == null)
                {
                    prevX = itemsWithX;
                    continue;
                }
                foreach (ISchemeShape item in prevX)
                {
                    foreach (ISchemeShape item2 in itemsWithX)
                    {
                        if (adjacentList[item.MappedReferenceObject].Contains(item2.MappedReferenceObject))
                        {
                            continue;
                        }
                        ISupportDependencies obj1 = svc[item.MappedReferenceObject];
                        ISupportDependencies obj2 = svc[item2.MappedReferenceObject];
                        ITechnologyElementDependency edge = obj1.CreateDependency(DependencyType.FinishToStart, obj2, 0, null);
                        // The new connector is created already attached to both shapes. The edge
                        // also goes into edges and the adjacency set, so the same pair is never
                        // linked twice.
                        registeredConnectors[edge.Guid] = schemeCreator.CreateConnector(currentScheme, item.Guid, item2.Guid, dependenciesConnectorColor, edge);
                        edges.Add(edge);
                        adjacentList[item.MappedReferenceObject].Add(item2.MappedReferenceObject);
                    }
                }

                // After each column pair, all finish-to-start connectors are attached again,
                // including the ones just created.
                foreach (ITechnologyElementDependency edge in edges)
                {
                    if (edge.Type != DependencyType.FinishToStart)
                    {
                        continue;
                    }

                    SetDirectionFinishToStart(edge, registeredShapes, registeredConnectors);
                }

                prevX = itemsWithX;
            }
        }
        /// <summary>
        /// Packs the bytes as B,G,R,A. BitConverter uses the machine's byte order, so on a
        /// little-endian machine the result is A&lt;&lt;24 | R&lt;&lt;16 | G&lt;&lt;8 | B.
        /// </summary>
        private int GetConnectorColor(Color color)
        {
            return BitConverter.ToInt32(new[] { color.B, color.G, color.R, color.A }, 0);
        }
        /// <summary>
        /// Adds the shape to the save set before moving it, so the new position is saved with the
        /// rest.
        /// </summary>
        private void ChangePosition(ISaveService saveService, ISchemeShape shape, int x, int y)
        {
            saveService.Add(shape);
            shape.Position = new Point(x, y);
        }
        /// <summary>
        /// Links the edge's connector from the source shape to the target shape, using connection
        /// point index 1 at the start and 3 at the end.
        /// </summary>
        private void SetDirectionFinishToStart(ITechnologyElementDependency edge, IDictionary<Guid, ISchemeShape> registeredShapes, IDictionary<Guid, ISchemeConnector> registeredConnectors)
        {
            ISchemeShape from = registeredShapes[edge.FromObject.Guid];
            ISchemeShape to = registeredShapes[edge.ToObject.Guid];
            ISchemeConnector connector = registeredConnectors[edge.Guid];
            connector.BeginItem = from.Guid;
            connector.EndItem = to.Guid;
            connector.BeginItemPointIndex = 1;
            connector.EndItemPointIndex = 3;
        }
        /// <summary>
        /// Returns false as soon as any shape, other than the one whose Guid equals skip, lies at a
        /// Euclidean distance of at most 2*radius from (x,y). For example, with radius 50, a shape
        /// at (200,100) blocks (200,0).
        /// </summary>
        private bool CanDraw(int x, int y, IDictionary<Guid, ISchemeShape> registeredShapes, int radius, Guid skip)
        {
            foreach (ISchemeShape shape in registeredShapes.Values)
            {
                if (shape.Guid == skip)
                {
                    continue;
                }
                var p = shape.Position;
                var distance = Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));
                if (distance + radius >= radius && 2 * radius >= distance)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
