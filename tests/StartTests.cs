using Xunit;

namespace Tests
{
    /// <summary>Job 1: the start screen leads into the story.</summary>
    public class StartTests
    {
        [Fact]
        public void StartButtonFadesTheStartScreenAndBeginsTheStory()
        {
            Session s = Session.Game();
            Assert.Contains("button: Start", s.host.Look());
            string screen = s.Choose("Start");
            Assert.Contains("The sun climbs over the dunes.", screen);
            Assert.DoesNotContain("button: Start", screen);
            Assert.DoesNotContain("Loading...", screen);
        }
    }
}
