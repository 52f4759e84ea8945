/*
 * Expands a position in a tree of projects, products and modifications into lists of ProductData
 * records. A list can cover everything from that position onward, everything up to it, or
 * everything between two positions. All queries scan the dictionary passed to the constructor,
 * which the class only reads, and pick siblings by ParentId and Order while climbing through
 * Parent references. Each level of the climb adds the siblings after or before the current node,
 * so together the levels cover the rest of the tree in that direction. Every chosen node goes
 * through the static CreateProductData, which gives projects, products and modifications different
 * record shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers
{
    /// <summary>
    /// Holds no state besides the dictionary it is given, so one instance can answer repeated
    /// queries over the same loaded data.
    /// </summary>
    internal class ProductDataHelper
    {
        /// <summary>
        /// Every loaded object, keyed by Guid. All sibling queries enumerate its Values, so each
        /// query is a full scan. A direct Guid lookup happens only in CreateProductData(Guid).
        /// </summary>
        private readonly Dictionary<Guid, LoadedProductDataObject> _dataObjects;

        /// <summary>
        /// Keeps the given dictionary by reference, so objects added to it later are seen by later
        /// queries.
        /// </summary>
        public ProductDataHelper(Dictionary<Guid, LoadedProductDataObject> dataObjects)
        {
            _dataObjects = dataObjects;
        }

        /// <summary>
        /// Sibling filters: an object matches when it has the given ParentId and its Order lies on
        /// the named side of the bound. The OrEqual forms include the bound node itself, which is
        /// how the start and end nodes enter a range.
        /// </summary>
        private static Func<int, LoadedProductDataObject, int, bool> MoreOrEqualOrder
            => (parentId, o, order) => o.ParentId == parentId && o.Order >= order;

        private static Func<int, LoadedProductDataObject, int, bool> MoreOrder
            => (parentId, o, order) => o.ParentId == parentId && o.Order > order;

        private static Func<int, LoadedProductDataObject, int, bool> LessOrEqualOrder
            => (parentId, o, order) => o.ParentId == parentId && o.Order <= order;

        private static Func<int, LoadedProductDataObject, int, bool> LessOrder
            => (parentId, o, order) => o.ParentId == parentId && o.Order < order;

        /// <summary>
        /// Both bounds are exclusive: for bounds 2 and 5 only Orders 3 and 4 match, so callers
        /// cover the start and end siblings separately.
        /// </summary>
        private static Func<int, LoadedProductDataObject, int, int, bool> IntermediateOrder
            => (parentId, o, startOrder, endOrder) => o.ParentId == parentId && o.Order > startOrder && o.Order < endOrder;

        /// <summary>
        /// Type selectors passed into the sibling queries, so one query body serves projects,
        /// products and modifications.
        /// </summary>
        private static Func<LoadedProductDataObject, bool> IsProject
            => o => o.IsProject;

        private static Func<LoadedProductDataObject, bool> IsProduct
            => o => o.IsProduct;

        private static Func<LoadedProductDataObject, bool> IsModification
            => o => o.IsModification;

        /// <summary>
        /// Collects everything from the start object to the end of its project. The start's own
        /// level is taken from its Order onward, then the strictly later siblings of each ancestor
        /// below the project. Example: a modification at Order 2 under product P gives its siblings
        /// with Order 2 or more, then the products after P in the same project. With
        /// addOtherProjects, later projects are appended whole.
        /// </summary>
        public List<ProductData> GetMoreProductData(LoadedProductDataObject startDataObject,
                                                    bool addOtherProjects = false)
        {
            var productData = new List<ProductData>();

            // A project is taken whole; CreateProductData ignores the parent id for projects, so
            // the 0 passed has no effect.
            if (startDataObject.IsProject)
            {
                productData.Add(
                    CreateProductData(startDataObject, 0));
            }
            else if (startDataObject.IsProduct)
            {
                // A product start covers itself and the later products of its project, or the
                // project itself when those are all of its children.
                productData.AddRange(
                    GetMoreOrEqualOrder(IsProduct, startDataObject));
            }
            else
            {
                // Only modifications with the same ParentId count as siblings here, and the result
                // may collapse to the parent when all of its children are covered.
                productData.AddRange(
                    GetMoreOrEqualOrder(IsModification, startDataObject));

                var parentDataObject = startDataObject.Parent;
                // The climb stops below the project, so later sibling products are added, but
                // later projects only come from addOtherProjects. A null parent also ends the
                // climb.
                while (parentDataObject != null && !parentDataObject.IsProject)
                {
                    if (parentDataObject.IsModification)
                    {
                        productData.AddRange(
                            GetMoreOrder(IsModification, parentDataObject.Order, parentDataObject.ParentId));
                    }
                    else if (parentDataObject.IsProduct)
                    {
                        productData.AddRange(
                            GetMoreOrder(IsProduct, parentDataObject.Order, parentDataObject.ParentId));
                    }

                    parentDataObject = parentDataObject.Parent;
                }
            }

            if (addOtherProjects)
            {
                // Climbs to the enclosing project. If there is none, nothing more is added;
                // projects are queried with parent id 0.
                var startProject = GetProductDataByType(startDataObject, IsProject);
                if (startProject != null)
                {
                    productData.AddRange(
                        GetMoreOrder(IsProject, startProject.Order, 0));
                }
            }

            return productData;
        }

        /// <summary>
        /// Mirror of GetMoreProductData. It covers everything from the start of the project up to
        /// and including the end object, taking strictly earlier siblings at each ancestor level,
        /// and earlier projects when addOtherProjects is set.
        /// </summary>
        public List<ProductData> GetLessProductData(LoadedProductDataObject endDataObject,
                                                    bool addOtherProjects = false)
        {
            var productData = new List<ProductData>();

            if (endDataObject.IsProject)
            {
                productData.Add(
                    CreateProductData(endDataObject, 0));

            }
            else if (endDataObject.IsProduct)
            {
                productData.AddRange(
                    GetLessOrEqualOrder(IsProduct, endDataObject));
            }
            else
            {
                productData.AddRange(
                    GetLessOrEqualOrder(IsModification, endDataObject));

                var parentDataObject = endDataObject.Parent;
                while (parentDataObject != null && !parentDataObject.IsProject)
                {
                    if (parentDataObject.IsModification)
                    {
                        productData.AddRange(
                            GetLessOrder(IsModification, parentDataObject.Order, parentDataObject.ParentId));
                    }
                    else if (parentDataObject.IsProduct)
                    {
                        productData.AddRange(
                            GetLessOrder(IsProduct, parentDataObject.Order, parentDataObject.ParentId));
                    }

                    parentDataObject = parentDataObject.Parent;
                }
            }

            if (addOtherProjects)
            {
                var endProject = GetProductDataByType(endDataObject, IsProject);
                if (endProject != null)
                {
                    productData.AddRange(
                        GetLessOrder(IsProject, endProject.Order, 0));
                }
            }

            return productData;
        }

        /// <summary>
        /// Wraps one object with its own ParentId, which for a product becomes the project id in
        /// the record.
        /// </summary>
        public ProductData GetEqualProductData(LoadedProductDataObject dataObject)
        {
            return CreateProductData(dataObject, dataObject.ParentId);
        }

        /// <summary>
        /// Looks the Guid up in the shared dictionary and returns null when no object is found, so
        /// callers must check the result.
        /// </summary>
        public ProductData CreateProductData(Guid objectGuid)
        {
            var dataObject = _dataObjects.GetDictValueOrDefault(objectGuid);
            if (dataObject == null)
            {
                return null;
            }

            return CreateProductData(dataObject, dataObject.ParentId);
        }

        /// <summary>
        /// Covers the span from start to end, both included, plus every project strictly between
        /// their projects. The case is picked by comparing the products above each endpoint:
        /// different projects, different products in one project, or the same product. In the last
        /// case, an endpoint that is the product itself reduces the work to the other side.
        /// </summary>
        public List<ProductData> GetIntermediateProductData(LoadedProductDataObject startDataObject,
                                                            LoadedProductDataObject endDataObject,
                                                            ConvertApplicabilityContext context)
        {
            // Projects between the endpoints come first in the result, but they are dropped again
            // if either product lookup below fails.
            var projectsData = GetIntermediateProjects(startDataObject, endDataObject);
            var productData = new List<ProductData>(projectsData.Count);
            productData.AddRange(projectsData);

            var startProduct = GetProductDataByType(startDataObject, IsProduct);
            var endProduct = GetProductDataByType(endDataObject, IsProduct);

            // An endpoint with no product above it, such as a project, cannot be placed. Both
            // Guids are then recorded as not converted, and an empty list replaces any projects
            // gathered above.
            if (startProduct == null || endProduct == null)
            {
                context.NotConvertedData.AddRange(
                    new[]
                        {
                            startDataObject.Guid,
                            endDataObject.Guid
                        });

                return new List<ProductData>();
            }

            // Endpoints under products in different projects are covered as everything after the
            // start plus everything before the end. This assumes the products lie in the projects
            // at either end of the intermediate range.
            if (startProduct.Id != endProduct.Id && startProduct.ParentId != endProduct.ParentId)
            {
                productData.AddRange(
                    GetMoreProductData(startDataObject));
                productData.AddRange(
                    GetLessProductData(endDataObject));
            }
            else if (startProduct.Id != endProduct.Id)
            {
                // Products in one project: the start's part of its product, the products
                // strictly between, and the end's part of its product.
                productData.AddRange(
                    GetProductPartData(startDataObject, true));
                // Products strictly between the two, compared within the start product's project.
                // The endpoints' own products are covered by the two part calls around this loop.
                foreach (var dataObject in _dataObjects.Values.Where(
                             o => o.IsProduct && IntermediateOrder(startProduct.ParentId, o, startProduct.Order, endProduct.Order)))
                {
                    productData.Add(CreateProductData(dataObject, startProduct.ParentId));
                }
                productData.AddRange(
                    GetProductPartData(endDataObject, false));
            }
            else if (startDataObject.IsProduct)
            {
                // The start is the product itself, so everything in it up to the end is wanted:
                // the end's part, taken backward.
                productData.AddRange(
                    GetProductPartData(endDataObject, false));
            }
            else if (endDataObject.IsProduct)
            {
                // The end is the whole product, so the start's part, taken forward, covers the
                // rest of it.
                productData.AddRange(
                    GetProductPartData(startDataObject, true));
            }
            else
            {
                // Both endpoints are modifications in one product. The climb returns plain
                // objects, and each is wrapped here with its own ParentId.
                var modificationsData = GetIntermediateModifications(startDataObject, endDataObject);
                foreach (var dataObject in modificationsData)
                {
                    productData.Add(CreateProductData(dataObject, dataObject.ParentId));
                }
            }

            return productData;
        }

        /// <summary>
        /// Part of a product on one side of a modification. The node's own level is taken at or
        /// after its Order when more is true, at or before it otherwise, followed by the strictly
        /// later or earlier siblings of each modification ancestor. Unlike GetMoreProductData, the
        /// climb stops at the product and adds no sibling products. A product argument yields just
        /// itself.
        /// </summary>
        private List<ProductData> GetProductPartData(LoadedProductDataObject dataObject, bool more)
        {
            if (dataObject.IsProduct)
            {
                return new List<ProductData> { GetEqualProductData(dataObject) };
            }

            var productData = more
                                  ? GetMoreOrEqualOrder(IsModification, dataObject)
                                  : GetLessOrEqualOrder(IsModification, dataObject);

            var parentDataObject = dataObject.Parent;
            while (parentDataObject != null && parentDataObject.IsModification)
            {
                productData.AddRange(more
                                         ? GetMoreOrder(IsModification, parentDataObject.Order, parentDataObject.ParentId)
                                         : GetLessOrder(IsModification, parentDataObject.Order, parentDataObject.ParentId));
                parentDataObject = parentDataObject.Parent;
            }

            return productData;
        }

        private List<ProductData> GetMoreOrEqualOrder(Func<LoadedProductDataObject, bool> typeSelector,
                                                      LoadedProductDataObject startDataObject)
        {
            var dataObjects =
                _dataObjects.Values.Where(o => typeSelector(o) && MoreOrEqualOrder(startDataObject.ParentId, o, startDataObject.Order));

            // When the matches equal the parent's child count, the whole parent is in range, so
            // one record for the parent replaces them. Example: a start at Order 1 among three
            // children with Orders 1 to 3 matches all three and returns only the parent. The count
            // includes only objects that pass the type selector, and the deferred query is re-run
            // by each Count call and by the loop.
            if (startDataObject.Parent != null &&
                startDataObject.Parent.Children.Count == dataObjects.Count())
            {
                return
                    new List<ProductData>(1)
                        {
                            CreateProductData(startDataObject.Parent, startDataObject.Parent.ParentId)
                        };
            }

            var productData = new List<ProductData>(dataObjects.Count());
            foreach (var o in dataObjects)
            {
                // For products the start's ParentId becomes the project id; for modifications
                // CreateProductData ignores it.
                productData.Add(
                    CreateProductData(o, startDataObject.ParentId));
            }

            return productData;
        }

        /// <summary>
        /// Strictly later siblings under parentId, with no collapse to the parent. It is used for
        /// ancestor levels, where the ancestor itself is only partly in range and must not be taken
        /// whole.
        /// </summary>
        private List<ProductData> GetMoreOrder(Func<LoadedProductDataObject, bool> typeSelector,
                                               int order,
                                               int parentId)
        {
            var dataObjects =
                _dataObjects.Values.Where(o => typeSelector(o) && MoreOrder(parentId, o, order));

            var productData = new List<ProductData>(dataObjects.Count());
            foreach (var o in dataObjects)
            {
                productData.Add(
                    CreateProductData(o, parentId));
            }

            return productData;
        }

        /// <summary>
        /// Mirror of GetMoreOrEqualOrder with Order at or before the end, including the same
        /// collapse to the parent; unlike the other sibling queries it is public.
        /// </summary>
        public List<ProductData> GetLessOrEqualOrder(Func<LoadedProductDataObject, bool> typeSelector,
                                                     LoadedProductDataObject endDataObject)
        {
            var dataObjects =
                _dataObjects.Values.Where(o => typeSelector(o) && LessOrEqualOrder(endDataObject.ParentId, o, endDataObject.Order));

            if (endDataObject.Parent != null &&
                endDataObject.Parent.Children.Count == dataObjects.Count())
            {
                return
                    new List<ProductData>(1)
                        {
                            CreateProductData(endDataObject.Parent, endDataObject.Parent.ParentId)
                        };
            }

            var productData = new List<ProductData>(dataObjects.Count());
            foreach (var o in dataObjects)
            {
                productData.Add(
                    CreateProductData(o, endDataObject.ParentId));
            }

            return productData;
        }

        /// <summary>
        /// Mirror of GetMoreOrder: strictly earlier siblings under parentId, with no collapse.
        /// </summary>
        private List<ProductData> GetLessOrder(Func<LoadedProductDataObject, bool> typeSelector,
                                               int order,
                                               int parentId)
        {
            var dataObjects =
                _dataObjects.Values.Where(o => typeSelector(o) && LessOrder(parentId, o, order));

            var productData = new List<ProductData>(dataObjects.Count());
            foreach (var o in dataObjects)
            {
                productData.Add(
                    CreateProductData(o, parentId));
            }

            return productData;
        }

        /// <summary>
        /// Projects strictly between the endpoints' projects by Order, each as a whole-project
        /// record; the endpoints' own projects are excluded. Example: endpoint projects at Orders 1
        /// and 4 give the projects at 2 and 3. If either endpoint has no project above it, the list
        /// is empty.
        /// </summary>
        private List<ProductData> GetIntermediateProjects(LoadedProductDataObject startDataObject,
                                                          LoadedProductDataObject endDataObject)
        {
            var startProject = GetProductDataByType(startDataObject, IsProject);
            var endProject = GetProductDataByType(endDataObject, IsProject);

            if (endProject == null || startProject == null)
            {
                return new List<ProductData>();
            }

            var projectsData =
                _dataObjects.Values.Where(
                    o => o.IsProject && IntermediateOrder(0, o, startProject.Order, endProject.Order));

            var productData = new List<ProductData>(projectsData.Count());
            foreach (var data in projectsData)
            {
                productData.Add(
                    CreateProductData(data, 0));
            }

            return productData;
        }

        /// <summary>
        /// Returns the modifications from start to end within one product as plain objects.
        /// Example: product children A, B, C at Orders 1 to 3, with start A and end C. At C's level
        /// the earlier siblings are A and B; A is the start, so the walk stops with C, A, B. If A
        /// instead held A1 and A2 and the start were A1, A is the start's branch, is replaced by A1
        /// and A2, and the result is C, A1, A2, B.
        /// </summary>
        private List<LoadedProductDataObject> GetIntermediateModifications(LoadedProductDataObject startDataObject,
                                                                           LoadedProductDataObject endDataObject)
        {
            // The end is always included.
            var modificationsData = new List<LoadedProductDataObject> { endDataObject };

            var parentDataObject = endDataObject;

            // Climbs from the end's own level toward the product. At each level, earlier siblings
            // are taken. A sibling that contains the start in its subtree is replaced by the part
            // of that subtree from the start onward. The walk stops on reaching the start or the
            // level that holds it, because everything below it is already covered.
            while (parentDataObject != null && !parentDataObject.IsProduct && parentDataObject.Guid != startDataObject.Guid)
            {
                // Earlier siblings of the current node, of any type. When the start is among them,
                // those before it are dropped.
                var siblingsData = GetModificationsWithLessOrder(startDataObject, parentDataObject).ToList();
                // ContainEndProduct is called with the start as the target, so this finds the
                // sibling whose subtree holds the start.
                var startBranch = siblingsData.FirstOrDefault(o => ContainEndProduct(o, startDataObject));
                if (startBranch != null)
                {
                    // Siblings before the start's branch lie outside the range.
                    siblingsData = siblingsData.Where(o => o.Order >= startBranch.Order).ToList();
                }

                foreach (var dataObject in siblingsData)
                {
                    if (ContainEndProduct(dataObject, startDataObject))
                    {
                        modificationsData.AddRange(
                            GetModificationsWithMoreOrEqualOrder(startDataObject, dataObject));
                    }
                    else
                    {
                        modificationsData.Add(dataObject);
                    }
                }

                // Either test means the start's level has been reached, so higher levels have
                // nothing left to add.
                if (startBranch != null || siblingsData.Contains(startDataObject))
                {
                    break;
                }

                parentDataObject = parentDataObject.Parent;
            }

            return modificationsData;
        }

        /// <summary>
        /// Takes the start's siblings at or after it, then the strictly later modification siblings
        /// of each ancestor up to but not including endParentDataObject, the branch being replaced.
        /// No collapse to a parent happens here, since plain objects are returned.
        /// </summary>
        private List<LoadedProductDataObject> GetModificationsWithMoreOrEqualOrder(LoadedProductDataObject startDataObject,
                                                                                   LoadedProductDataObject endParentDataObject)
        {
            var modificationsData =
                _dataObjects.Values.Where(o => IsModification(o) && MoreOrEqualOrder(startDataObject.ParentId, o, startDataObject.Order));

            var modificationsResult = new List<LoadedProductDataObject>(modificationsData.Count());
            foreach (var data in modificationsData)
            {
                modificationsResult.Add(data);
            }

            var parentDataObject = startDataObject.Parent;
            while (parentDataObject != null && parentDataObject.Guid != endParentDataObject.Guid)
            {
                if (parentDataObject.IsModification)
                {
                    modificationsResult.AddRange(
                        GetModificationsWithMoreOrder(parentDataObject.Order, parentDataObject.ParentId));
                }

                parentDataObject = parentDataObject.Parent;
            }

            return modificationsResult;
        }

        /// <summary>
        /// Strictly later modification siblings under parentId, returned as objects rather than as
        /// records.
        /// </summary>
        private List<LoadedProductDataObject> GetModificationsWithMoreOrder(int order,
                                                                            int parentId)
        {
            var modificationsData =
                _dataObjects.Values.Where(o => IsModification(o) && MoreOrder(parentId, o, order));

            var modificationsResult = new List<LoadedProductDataObject>(modificationsData.Count());
            foreach (var data in modificationsData)
            {
                modificationsResult.Add(data);
            }

            return modificationsResult;
        }

        /// <summary>
        /// Siblings of the given node with a lower Order, with no type filter. If the start is
        /// among them, only those from the start's Order on are kept. The result is a deferred
        /// query.
        /// </summary>
        private IEnumerable<LoadedProductDataObject> GetModificationsWithLessOrder(LoadedProductDataObject startDataObject,
                                                                                   LoadedProductDataObject endDataObject)
        {
            var modificationsData = _dataObjects.Values.Where(o => o.ParentId == endDataObject.ParentId && o.Order < endDataObject.Order);

            if (modificationsData.Contains(startDataObject))
            {
                modificationsData =
                    modificationsData.Where(o => o.Order >= startDataObject.Order);
            }

            return modificationsData;
        }

        /// <summary>
        /// Depth-first search of the first node's descendants for the second node. The first node
        /// itself is not compared, so a node never contains itself. Recursion depth follows the
        /// depth of the tree.
        /// </summary>
        private static bool ContainEndProduct(LoadedProductDataObject startDataObject,
                                              LoadedProductDataObject endProductData)
        {
            if (startDataObject.Children.Contains(endProductData))
            {
                return true;
            }

            foreach (var dataObject in startDataObject.Children)
            {
                if (ContainEndProduct(dataObject, endProductData))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Climbs from the object itself through Parent until the selector matches. It returns the
        /// object when it already matches, and null when the top is passed without a match.
        /// </summary>
        private static LoadedProductDataObject GetProductDataByType(LoadedProductDataObject dataObject, Func<LoadedProductDataObject, bool> typeSelector)
        {
            while (dataObject != null && !typeSelector(dataObject))
            {
                dataObject = dataObject.Parent;
            }

            return dataObject;
        }

        /// <summary>
        /// Builds the record for one object. Projects pass their Id and 0. Products pass the given
        /// parentId and their Id. Modifications pass the ParentId and Id of their first
        /// non-modification ancestor, a slash-separated Guid path and their own Guid. The parentId
        /// argument only affects products.
        /// </summary>
        private static ProductData CreateProductData(LoadedProductDataObject dataObject, int parentId)
        {
            if (dataObject.IsProject)
            {
                return new ProductData(dataObject.Id, 0, string.Empty, dataObject.Guid);
            }

            if (dataObject.IsProduct)
            {
                return new ProductData(parentId, dataObject.Id, string.Empty, dataObject.Guid);
            }

            // Pushing while climbing and popping afterward puts the top-most modification first.
            // Example: modification B under modification A under product P gives the path of A's
            // Guid, a slash, then B's Guid, and the record (P.ParentId, P.Id, path, B's Guid).
            var modificationStack = new Stack<Guid>();
            var ownerDataObject = dataObject;
            while (ownerDataObject != null && ownerDataObject.IsModification)
            {
                modificationStack.Push(ownerDataObject.Guid);
                ownerDataObject = ownerDataObject.Parent;
            }

            var dataObjectGuidStringBuilder = new StringBuilder();
            while (modificationStack.Count > 0)
            {
                dataObjectGuidStringBuilder.Append(
                    $"{modificationStack.Pop()}/");
            }

            var id = ownerDataObject.Id;
            var ownerId = ownerDataObject.ParentId;

            // Limiting Replace to the last character removes only the trailing slash, so a single
            // modification gives just its own Guid.
            var objectGuid = dataObjectGuidStringBuilder.Replace("/", "", dataObjectGuidStringBuilder.Length - 1, 1).ToString();
            return new ProductData(ownerId, id, objectGuid, dataObject.Guid);
        }
    }
}
