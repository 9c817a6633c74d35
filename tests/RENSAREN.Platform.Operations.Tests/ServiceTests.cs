/*
 * Exercises service listing and control against a throwaway systemd unit written for each test.
 * WithTestUnit creates the unit file, finds the unit in the service listing and runs the test
 * body. It then stops the unit and deletes the file even when the body fails, so no unit lingers
 * between runs.
 */
using RENSAREN.Platform.Operations.Service;

namespace RENSAREN.Platform.Operations.Tests;

// Runs through systemctl as found on PATH: stubs/systemctl.sh puts the stand-in there.
public class ServiceTests
{
    private const string UnitDirectory = "/etc/systemd/system";

    /// <summary>
    /// Needs write access to the unit directory. Single throws if the listing lacks the unit, which
    /// leaves service null; this is why cleanup uses ?.
    /// </summary>
    private static void WithTestUnit(string name, Action<OSServiceDetails, string> test)
    {
        string unitFile = Path.Combine(UnitDirectory, name);
        // The Description line is what DisplayName reports, and the 300-second sleep keeps the
        // unit running long enough to observe.
        File.WriteAllText(unitFile, "[Unit]\nDescription=RENSAREN operations test unit\n[Service]\nExecStart=/bin/sleep 300\n");
        OSServiceDetails service = null;
        try
        {
            service = OSServiceDetailsSource.GetServiceDetails().Single(s => s.ServiceName == name);
            test(service, unitFile);
        }
        finally
        {
            try
            {
                service?.Stop();
            }
            catch (InvalidOperationException)
            {
                // the unit file is gone already
            }
            File.Delete(unitFile);
        }
    }

    [Fact]
    public void ListsStartsAndStopsAUnit()
    {
        WithTestUnit("rensaren-operations-test.service", (service, _) =>
        {
            Assert.Equal("RENSAREN operations test unit", service.DisplayName);
            Assert.Equal(ServiceStatus.Stopped, service.Status);

            service.Start();
            service.WaitForStatus(ServiceStatus.Running, TimeSpan.FromSeconds(20));
            Assert.True(service.CanStop);

            service.Stop();
            service.WaitForStatus(ServiceStatus.Stopped, TimeSpan.FromSeconds(20));
            Assert.False(service.CanStop);
        });
    }

    [Fact]
    public void ControlErrorsSurface()
    {
        WithTestUnit("rensaren-operations-errors.service", (service, unitFile) =>
        {
            Assert.Throws<InvalidOperationException>(() => service.Pause());
            Assert.Throws<TimeoutException>(() => service.WaitForStatus(ServiceStatus.Running, TimeSpan.FromSeconds(1)));

            // Deleting the file mid-test makes Start fail; the Delete in cleanup then finds no
            // file, which File.Delete accepts.
            File.Delete(unitFile);
            Assert.Throws<InvalidOperationException>(() => service.Start());
        });
    }
}
