/*
 * The start: the player loads Title through its scene table and the buttons reach Title's handlers.
 */
using Xunit;

namespace Tests
{
    public class TitleTests
    {
        [Fact]
        public void TitleShowsItsButtonsAndNewGameOpensTheScenarios()
        {
            Play.Start();
            var title = Play.Run("show");
            Assert.Contains("Canvas/palBack/Functions/NewGame [button]", title);
            Assert.DoesNotContain("palScenario/scenario1", title);

            Play.Run("click Canvas/palBack/Functions/NewGame");
            var scenarios = Play.Run("show");
            Assert.Contains("Canvas/palScenario/scenario3 [button] \"221年", scenarios);
            Assert.Contains("Canvas/palScenario/Difficulty/General [toggle] on", scenarios);
        }
    }
}
