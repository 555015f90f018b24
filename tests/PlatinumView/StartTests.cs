using System;
using System.Threading;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    public class StartTests
    {
        // the later instance runs in its own application domain (remoting channels are per domain)
        private static void startAgain()
        {
            AppDomain d = AppDomain.CurrentDomain;
            d.SetData("first", ApplicationInstanceManager.CreateSingleInstance((string)d.GetData("name"), (s, e) => { }));
        }

        [Fact]
        public void SecondInstanceHandsItsArgumentsToTheFirst()
        {
            string name = "PVTests" + Guid.NewGuid().ToString("N");
            ManualResetEvent received = new ManualResetEvent(false);
            InstanceCallbackEventArgs handed = null;
            Assert.True(ApplicationInstanceManager.CreateSingleInstance(name, (s, e) => { handed = e; received.Set(); }));

            AppDomain second = AppDomain.CreateDomain("second", null, AppDomain.CurrentDomain.SetupInformation);
            second.SetData("name", name);
            second.DoCallBack(startAgain);
            Assert.False((bool)second.GetData("first"));
            Assert.True(received.WaitOne(5000));
            // both domains share the process's arguments: "not the first" is what only the second start has
            Assert.False(handed.IsFirstInstance);
            Assert.Equal(Environment.GetCommandLineArgs(), handed.CommandLineArgs);
            AppDomain.Unload(second);
        }
    }
}
