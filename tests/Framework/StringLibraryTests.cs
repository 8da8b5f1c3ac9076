using mivaVel.Resources;
using Xunit;

namespace Tests.Framework
{
    /// <summary>
    /// The shell fills some of the framework's strings in: the shutdown countdown replaces "#" with
    /// the seconds left, the USB sync question "[name]" and "[br]", the install progress "{0}"/"{1}".
    /// </summary>
    public class StringLibraryTests
    {
        [Fact]
        public void FilledStringsHoldTheTokensTheirCallersReplace()
        {
            Assert.Contains("#", StringLibrary.ShutDownWillBegin1);
            Assert.Contains("[name]", StringLibrary.SyncConfirmOverwrite);
            Assert.Contains("[br]", StringLibrary.SyncConfirmOverwrite);
            Assert.Contains("[name]", StringLibrary.ZALVINEXMultipleLocaleError);
            Assert.Contains("3", string.Format(StringLibrary.NofNComplete, 3, 4));
            Assert.Contains("4", string.Format(StringLibrary.NofNComplete, 3, 4));
            Assert.Contains("Puzzle", string.Format(StringLibrary.InstallingOnTable, "Puzzle"));
        }
    }
}
