/*
 * One event reported on the map: its type (which picks the event's image and sound), a title and
 * a text, the cities it concerns, the general who reports it or the battle it is about, and how
 * long it stays on screen. Events show their image and play their sound unless told not to.
 */
using Game.Logic;

namespace Game.Data
{
    public class GameEvent
    {
        public GameEvent(GameEventType type, string name)
        {
            Type = type;
            Name = name;
            Description = string.Empty;
            RelatedCities = new City[0];
            ShowImage = true;
            PlaySound = true;
            WaitTime = 5;
        }

        public GameEventType Type { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public City[] RelatedCities { get; set; }

        public General Reporter { get; set; }

        public Battle RelatedBattle { get; set; }

        public bool ShowImage { get; set; }

        public bool PlaySound { get; set; }

        /// <summary>Seconds the event stays on screen.</summary>
        public float WaitTime { get; set; }
    }
}
