/*
 * Records milestones to a folder in Record mode, then replays the same folder in Play mode. In
 * Play mode each incoming milestone is compared in turn with the recorded ones. Failures counts
 * both mismatches and recorded milestones that never arrive before Close.
 */
using System.IO;
using mivaVel.Table;
using mivaVel.Testing;
using Xunit;

namespace Tests.Framework
{
    public class TestManagerTests
    {
        private static Milestone RoundEnded(int score, double angle)
        {
            Milestone milestone = new Milestone("Round-Ended");
            milestone.Attach(new MilestoneProperty("Score", score));
            // The third argument is the allowed difference: 45.4 against a recorded 45.0 passes,
            // while 46.0 fails.
            milestone.Attach(new MilestoneProperty("Angle", angle, 0.5));
            return milestone;
        }

        private static string Record(params Milestone[] milestones)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            TestManager recorder = new TestManager();
            // The folder path is random and is not created here. The recorder gets it with the
            // application name App, and the player is given the same two values.
            recorder.Initialize(TableManager.TestState.Record, dir, "App");
            foreach (Milestone milestone in milestones)
            {
                recorder.ProcessMilestone(milestone);
            }
            recorder.Close();
            return dir;
        }

        [Fact]
        public void PlayBackMatchesTheRecordedMilestonesWithinTolerance()
        {
            string dir = Record(RoundEnded(3, 45.0));

            TestManager player = new TestManager();
            player.Initialize(TableManager.TestState.Play, dir, "App");
            player.ProcessMilestone(RoundEnded(3, 45.4));
            player.Close();

            Assert.Equal(0, player.Failures);
        }

        [Fact]
        public void PlayBackCountsWrongAndMissingMilestones()
        {
            string dir = Record(RoundEnded(3, 45.0), RoundEnded(4, 90.0), RoundEnded(5, 0.0));

            TestManager player = new TestManager();
            player.Initialize(TableManager.TestState.Play, dir, "App");
            player.ProcessMilestone(RoundEnded(3, 46.0));   // angle outside the tolerance
            player.ProcessMilestone(RoundEnded(4, 90.0));
            player.Close();                                  // the third never came

            // One failure for the angle that is 1.0 off and one for the third milestone still
            // missing at Close. The exact second round adds none.
            Assert.Equal(2, player.Failures);
        }
    }
}
