/*
 * The special generals (those whose special mark names them so, see General.IsSpecial): when the
 * setting GameInstance.SpecialGeneral is on they enter play as gods (神将, property cap 140), with
 * what their skills give a god, and each month a god or boss in service is restored to full
 * stamina.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public static class SpecialGeneralLogic
    {
        /// <summary>
        /// Runs once, when the general first comes into play.
        /// </summary>
        public static void Initialize(General general)
        {
            if (GameInstance.SpecialGeneral && general.IsSpecial)
            {
                general.Form = GeneralForm.God;
                SkillLogic.ApplySpecialGeneralToGod(general);
            }
        }

        public static void ApplyMonthly(GamePlay play, List<GameEvent> events)
        {
            foreach (var general in GameData.GetEmployedGenerals().Where(g => g.Form == GeneralForm.God || g.Form == GeneralForm.Boss))
            {
                general.CurrentStamina = general.Stamina;
            }
        }
    }
}
