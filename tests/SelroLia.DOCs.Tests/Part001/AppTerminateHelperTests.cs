/*
 * Checks that the Ctrl+C handler sets Cancel on the event args only while DisableAppBreaking is
 * true. The container is built first with a silent output helper, a logger and the very helper
 * under test, so the container hands out the object whose flag the test switches. Two fresh event
 * args are then passed, one for each setting.
 */
using System;
using System.Reflection;
using Autofac;
using ConsoleCommons.Helpers;
using SelroLia.DOCs.Server.Common;
using Xunit;

namespace SelroLia.DOCs.Tests.Part001
{
    // Ctrl+C handling of the console tools, with the container the tools build at start.
    public class AppTerminateHelperTests
    {
        /// <summary>
        /// ConsoleCancelEventArgs has no public constructor, so its non-public one taking the
        /// special key is invoked by reflection to fake a Ctrl+C press.
        /// </summary>
        static ConsoleCancelEventArgs CtrlC() =>
            (ConsoleCancelEventArgs)Activator.CreateInstance(typeof(ConsoleCancelEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { ConsoleSpecialKey.ControlC }, null);

        [Fact]
        public void CtrlCIsRefusedOnlyWhileBreakingIsDisabled()
        {
            var appTerminateHelper = new AppTerminateHelper();
            DI.BuildContainer(() =>
            {
                var builder = new ContainerBuilder();
                builder.Register(_ => new OutputHelper { SilentMode = true });
                builder.Register(_ => appTerminateHelper);
                builder.Register<global::NLog.ILogger>(_ => global::NLog.LogManager.GetLogger("ConsoleCommonsTests"));
                return builder;
            });

            appTerminateHelper.DisableAppBreaking = true;
            var refused = CtrlC();
            appTerminateHelper.ConsoleCancelEventHandler(null, refused);

            appTerminateHelper.DisableAppBreaking = false;
            var allowed = CtrlC();
            appTerminateHelper.ConsoleCancelEventHandler(null, allowed);

            Assert.True(refused.Cancel);
            Assert.False(allowed.Cancel);
        }
    }
}
