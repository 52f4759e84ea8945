/*
 * Builds an in-memory tree of one project with four ordered children and asks ProductDataHelper
 * for the product data between the second and third child. The result must hold exactly those two
 * children, each carrying the project's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
    // The applicability conversion turns a start..end product range into product data; a range
    // between two products of one project covers those products and the ones between, no more.
    public class ProductDataHelperTests
    {
        /// <summary>
        /// One classes context is shared by every object that Add creates; the tree uses class id 1
        /// for the project and 2 for its children.
        /// </summary>
        static readonly ProductClassesContext Classes = new ProductClassesContext(1, 2, 3, 4);

        static LoadedProductDataObject Add(Dictionary<Guid, LoadedProductDataObject> objects, int id, int classId, LoadedProductDataObject parent, int order)
        {
            // A root (null parent) gets parent id 0, and each object gets a fresh Guid and the
            // name "N" plus its id, for example "N12".
            var dataObject = new LoadedProductDataObject(id, Guid.NewGuid(), parent?.Id ?? 0, order, classId, "N" + id, Classes) { Parent = parent };
            // The link is made both ways, Parent on the child and the child in the parent's
            // Children, so the helper can walk up or down the tree.
            parent?.Children.Add(dataObject);
            // Objects are keyed by Guid, which is how the helper finds them; the fresh Guid keeps
            // the dictionary's Add from hitting a duplicate key.
            objects.Add(dataObject.Guid, dataObject);
            return dataObject;
        }

        [Fact]
        public void RangeBetweenProductsOfOneProject_CoversOnlyThoseProducts()
        {
            var objects = new Dictionary<Guid, LoadedProductDataObject>();
            var project = Add(objects, 10, 1, null, 1);
            var first = Add(objects, 11, 2, project, 1);
            var second = Add(objects, 12, 2, project, 2);
            var third = Add(objects, 13, 2, project, 3);
            var fourth = Add(objects, 14, 2, project, 4);

            var data = new ProductDataHelper(objects).GetIntermediateProductData(second, third, null);

            // Both sides are ordered by Guid, so the order the helper returns does not matter;
            // first and fourth must be absent, so the range covers second to third and no further.
            Assert.Equal(new[] { second.Guid, third.Guid }.OrderBy(g => g), data.Select(d => d.ObjectGuid).OrderBy(g => g));
            Assert.All(data, d => Assert.Equal(project.Id, d.ProjectId));
        }
    }
}
