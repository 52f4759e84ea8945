using System.Reflection;
using SelroLia.PdmFramework.Login;
using Xunit;

namespace SelroLia.DOCs.Tests.Part084
{
    // The interactive ServerConnection.Open() logs in through the object model's LoginGateway,
    // which loads this library and takes its class implementing the login gate.
    public class LoginGatewayTests
    {
        [Fact]
        public void ObjectModelFindsTheLoginWindowsGate()
        {
            var gateway = typeof(SelroLia.DOCs.Model.LoginGateway)
                .GetProperty("Gateway", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            Assert.IsType<UniversalLoginGateway>(gateway);
        }
    }
}
