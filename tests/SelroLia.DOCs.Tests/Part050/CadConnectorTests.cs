using System;
using SelroLia.DOCs.Model.FilePreview.CADService;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Connectors of the CAD service's model, built directly from their nodes.
    public class CadConnectorTests
    {
        // A 2D connector's angle is the angle of its direction to the X axis, in degrees.
        [Fact]
        public void A2DConnectorsAngleIsItsDirectionsAngleToTheXAxis()
        {
            var upward = new Connector2D("up");
            upward.Initialize(new Point2D(1, 1), new Point2D(1, 3));
            var slanted = new Connector2D("slanted");
            slanted.Initialize(new Point2D(0, 0), new Point2D(3, 4));

            Assert.Equal(90, upward.GetAngle(), 9);
            Assert.Equal(Math.Atan2(4, 3) * 180 / Math.PI, slanted.GetAngle(), 9);
        }
    }
}
