using System;
using System.Threading.Tasks;
using Brimeto.Empower.Manager;
using Xunit;

namespace GNSSDirect.Tests.Empower
{
    [Collection("Empower")]
    public class ModuleManagerTests
    {
        // No module-bay service runs here: the availability event is never set, so the manager
        // must come up disconnected, answer with its defaults and refuse the calls that throw.
        // It is not disposed: its worker waits for the service on a pool thread, as in the program.
        [Fact]
        public async Task WithoutServiceApiIsUnavailable()
        {
            var run = Task.Run(() =>
            {
                var manager = ModuleManager.Instance;
                Assert.False(manager.IsAPIAvailable());
                Assert.Equal(0u, manager.ModuleBayCount);
                Assert.Null(manager.GetModuleStatus(0));
                Assert.Equal(-1, manager.GetModuleBayIndex("USB\\VID_05A3"));
                Assert.False(manager.NotifyUserEnable(0, true));
                Assert.Throws<ModuleManagerException>(() => manager.GetProperties(0));
                Assert.Throws<ModuleManagerException>(() => manager.PropertiesChangeEventEnable[0] = true);
            });
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
            await run;
        }
    }
}
