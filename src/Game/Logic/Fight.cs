/*
 * A skirmish between two battle armies, the attacker and the defender, on a field set by the
 * defender's terrain (inside a castle when he stands on one). FightLogic runs it turn by turn from
 * Prepare to End, through Duel when a challenge is taken up; the armies' outcome is written back to
 * the battle armies by FightLogic.EndFight.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public class Fight
    {
        public Fight(BattleArmy attacker, BattleArmy defender)
        {
            Terrain = defender.Terrain;
            InCastle = Terrain == TerrainType.Castle;
            Field = new FightField(Terrain);
            Status = FightStatus.Prepare;
            Attacker = new FightArmy(this, attacker, FightSide.Attacker);
            Defender = new FightArmy(this, defender, FightSide.Defender);
        }

        public FightArmy Attacker { get; private set; }
        public FightArmy Defender { get; private set; }
        public FightArmy[] Armies { get { return new[] {Attacker, Defender}; } }
        public FightArmy PlayerArmy { get { return Attacker.IsAI ? Defender : Attacker; } }
        public FightArmy AIArmy { get { return PlayerArmy.OpponentArmy; } }
        public FightSide PlayerSide { get { return PlayerArmy.Side; } }
        public TerrainType Terrain { get; private set; }
        public bool InCastle { get; private set; }
        public FightField Field { get; private set; }
        public FightStatus Status { get; set; }
        public int Turn { get; set; }

        public IEnumerable<FightUnit> GetAllActiveUnits()
        {
            return Armies.SelectMany(a => a.Units).Where(u => u.Status == FightUnitStatus.Active);
        }
    }
}
