/*
 * Checks that Start leads from the start screen into the story. It also checks that a known
 * command with a bad or missing argument only prints the command list and leaves the start screen
 * as it was.
 */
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

        [Theory]
        [InlineData("key Foo")]
        [InlineData("map 1 b")]
        [InlineData("wait")]
        public void AMistypedArgumentListsTheCommandsAndThePlayerGoesOn(string _command)
        {
            Session s = Session.Game();
            // The reply begins with the command list, and looking again still shows the Start
            // button.
            Assert.StartsWith("commands: ", s.Do(_command));
            Assert.Contains("button: Start", s.Do("look"));
        }
    }
}
