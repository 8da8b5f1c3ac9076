/*
 * Tests TableService as a Mono process called over WCF. Results are checked through replies, its
 * log and the projector script's log. The Running fixture starts one service that every test using
 * m_client shares, so those tests put shared state back, for example by stopping the shutdown
 * countdown they start. Tests that need another configuration or a command-line argument build
 * their own TableServiceRun in a using block, which kills its processes and deletes its folder
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;
using mivaVel.TableWCFServiceReference;
using Xunit;

namespace Tests.TableService
{
    // 017 TableService started as a process under Mono and called over WCF, one test per job of the program.
    public class TableServiceTests : IClassFixture<TableServiceTests.Running>
    {
        // One service for the WCF jobs: no config.xml yet, so it takes the "Hardware Version 1.0" preset (Cosmo projector).
        public sealed class Running : IDisposable
        {
            /// <summary>
            /// Built with no camera argument, so the service starts without config.xml.
            /// </summary>
            public readonly TableServiceRun Run = new TableServiceRun();
            public Running() { Run.StartService(); }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly TableServiceRun m_run;
        private readonly ITableWCFService m_client;

        public TableServiceTests(Running running)
        {
            m_run = running.Run;
            // Each test instance gets its own client to the shared service.
            m_client = m_run.Client();
        }

        [Fact]
        public void Start_WritesLogAndConfig_AndServesTheHardwareConfiguration()
        {
            Assert.Contains("SESSION STARTED", m_run.Log);
            // The service writes config.xml itself, filling in the camera from the preset.
            Assert.Contains("<Value>Cobalt USB</Value>", File.ReadAllText(Path.Combine(m_run.App, "config.xml")));
            Assert.Equal("Cosmo", m_client.HardwareGetInfo("Projector::Name"));
            Assert.True(m_client.HardwareTagExists("CAMERA::USB::VID"));
            Assert.False(m_client.HardwareTagExists("UPS"));
            // An unknown tag gives null rather than an error.
            Assert.Null(m_client.HardwareGetInfo("Scanner::Name"));
        }

        [Fact]
        public void GetPowerStatus_ReportsMainsPowerWithoutUPSAlarms()
        {
            // The values start opposite to the expected ones, so the asserts prove the call
            // overwrote all three.
            bool ac = false, low = true, fault = true;
            m_client.GetPowerStatus(ref ac, ref low, ref fault);
            Assert.True(ac);
            Assert.False(low);
            Assert.False(fault);
        }

        [Fact]
        public void ShutdownCountdown_CountsDownUntilStopped()
        {
            // -1 means no countdown is running.
            Assert.Equal(-1, m_client.GetShutdownCountdown());
            m_client.StartShutdownCountdown();
            Thread.Sleep(2500);
            int left = m_client.GetShutdownCountdown();
            // The range leaves room for timing slack around the 2.5 s wait.
            Assert.InRange(left, 20, 29);
            // Stopping again returns the shared service to -1 for the other tests.
            m_client.StopShutdownCountdown();
            Assert.Equal(-1, m_client.GetShutdownCountdown());
        }

        [Fact]
        public void Projector_IsTurnedOnAndOffOverCOM1()
        {
            m_client.TurnOnProjector();
            Assert.True(TableServiceRun.Eventually(() => m_run.Log.Contains("Projector, TurnOnProjector: Success")), m_run.Log);
            // The projector log must show the power state query answered with on.
            Assert.Contains("get powerstate\non\n", m_run.Projector);
            Assert.True(m_client.IsProjectorProjecting());
            m_client.TurnOffProjector();
            // Turning off is confirmed by polling the projector log, not the service log.
            Assert.True(TableServiceRun.Eventually(() => m_run.Projector.Contains("off now")));
            Assert.False(m_client.IsProjectorProjecting());
        }

        [Fact]
        public void IsRestartRequired_IsFalse()
        {
            Assert.False(m_client.IsRestartRequired());
        }

        [Fact]
        public void TableModel_WithoutABoard_FollowsTheConfiguredPCAndCamera()
        {
            // The shared service's preset is neither model; a run of its own with a different
            // camera value makes it a 230i table.
            Assert.False(m_client.Is230iTable());
            Assert.False(m_client.Is442iTable());
            using (TableServiceRun run = new TableServiceRun("Point Grey USB"))
            {
                run.StartService();
                ITableWCFService client = run.Client();
                Assert.True(client.Is230iTable());
                Assert.False(client.Is442iTable());
            }
        }

        [Fact]
        public void QuitArgument_EndsTheRunningInstance()
        {
            using (TableServiceRun run = new TableServiceRun(withProjector: false))
            {
                // With no instance running, -q exits 0 without serving.
                Assert.Equal(0, run.RunOnce("-q"));   // none running: it quits without serving
                var first = run.StartService();
                // A second -q signals the running instance through a named event, which lives in
                // this run's own TMPDIR.
                Assert.Equal(0, run.RunOnce("-q"));
                Assert.True(first.WaitForExit(20000), "first instance still runs");
                Assert.Contains("(Quit -q) EventSignalled", run.Log);
            }
        }

        [Fact]
        public void ProjectorOffArgument_SendsTheOffCommandAndExits0()
        {
            // A run of its own with a different projector value, checked by looking for (PWR0) in
            // the projector log.
            using (TableServiceRun run = new TableServiceRun("Cobalt USB", "Casio"))
            {
                // The service sends the command on another thread and exits one second later; a cold first
                // start under Mono can exit before the send, so one more start is allowed.
                Assert.Equal(0, run.RunOnce("-projector_off"));
                if (!TableServiceRun.Eventually(() => run.Projector.Contains("(PWR0)"), 5000))
                    Assert.Equal(0, run.RunOnce("-projector_off"));
                Assert.True(TableServiceRun.Eventually(() => run.Projector.Contains("(PWR0)"), 5000), run.Projector);
            }
        }

        [Fact]
        public void RebootRequiredArgument_Exits0ForACobaltCameraElse1()
        {
            using (TableServiceRun run = new TableServiceRun("Cobalt USB", withProjector: false))
            {
                // Exits 0 with the camera in the first config, then WriteConfig overwrites
                // config.xml between runs so the next run reads the other camera and exits 1.
                Assert.Equal(0, run.RunOnce("-reboot_required"));
                run.WriteConfig("Point Grey USB", "Cosmo");
                Assert.Equal(1, run.RunOnce("-reboot_required"));
            }
        }
    }
}
