using System.Linq;
using Example;
using Xunit;

namespace StandverseCards.Tests
{
    public class PluginTests : RoundTest
    {
        [Fact]
        public void StartBuildsEveryCardAndLogsLoaded()
        {
            Assert.Equal(166, CardChoice.instance.cards.Length);
            Assert.Contains(Host.Log, l => l.Contains("Standverse Cards 0.5.0 loaded"));
        }
    }
}
