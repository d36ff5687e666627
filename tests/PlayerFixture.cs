/*
 * Test helpers: start the player on a fresh data folder and run its commands, so that each test
 * goes through the game as the player joins it.
 */
using System;
using System.IO;
using System.Linq;
using Player;

namespace Tests
{
    public static class Play
    {
        /// <summary>Starts the game at Title in editor mode with an empty data folder.</summary>
        public static string Start()
        {
            var data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Program.Start(true, data);
            return data;
        }

        /// <summary>Runs the command lines and returns what the last one printed.</summary>
        public static string Run(params string[] lines)
        {
            return lines.Select(Program.Execute).ToArray().LastOrDefault();
        }

        /// <summary>Title → New game → scenario → Select → the kingdom button → Main.</summary>
        public static void NewGame(int scenarioId, int kingdomButton, string difficulty = null)
        {
            Start();
            Run("click Canvas/palBack/Functions/NewGame");
            if (difficulty != null) Run("click Canvas/palScenario/Difficulty/" + difficulty);
            Run("click Canvas/palScenario/scenario" + scenarioId, "wait 20",
                "click Canvas/palSelect/Kingdoms/Viewport/Content/btnKingdomSelect(Clone)[" + kingdomButton + "]",
                "click Canvas/palSelect/Start", "wait 30");
        }
    }
}
