/*
 * Fixed limits the rules share: the intelligence below which a general may still study, and
 * the property caps of the general forms (ordinary 130, god 140, boss and ghost 150, as
 * CoreMethod.General_GetPropertyLimitByForm gives them).
 */
namespace Game.Logic
{
    public static class GameParams
    {
        /// <summary>Generals whose intelligence is below this may study.</summary>
        public const int GENERAL_CANSTUDY_INTELLIGENCE = 100;
        /// <summary>Property cap of an ordinary general.</summary>
        public const int GENERAL_MAX_PROPERTY_HIGH1 = 130;
        /// <summary>Property cap of a god.</summary>
        public const int GENERAL_MAX_PROPERTY_HIGH2 = 140;
        /// <summary>Property cap of a boss or ghost.</summary>
        public const int GENERAL_MAX_PROPERTY_HIGH3 = 150;
    }
}
