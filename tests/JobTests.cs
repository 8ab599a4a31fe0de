using System.Threading.Tasks;
using Xunit;
using VoiceEditorAutomation;

namespace Tests
{
    public class JobTests
    {
        // Under Mono no process reports a main window, so each job stops at its first check.
        [Theory]
        [InlineData("PlayVoicePeak 1")]
        [InlineData("SaveCevioCSUIA path=C:\\out\\ now=20261213153000_ attachDatetime=1")]
        [InlineData("CheckCevioCSProgressBar")]
        [InlineData("InvokeVoicePeakSaveDialog")]
        [InlineData("SaveAIVoiceUIA frase=1 txtposition=2")]
        [InlineData("SaveGynoidTalkUIA frase=0 txtposition=1 path=C:\\out\\")]
        public async Task JobWithoutEditorWindowReturnsMinusOne(string commandLine)
        {
            Assert.Equal(-1, await Program.Run(commandLine.Split(' ')));
        }
    }
}
