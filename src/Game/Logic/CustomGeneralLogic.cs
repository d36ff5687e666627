/*
 * Holds the general the player is building. CustomInfo carries the editable name, sex, portrait
 * and rolled stats, and GenerateGeneral copies them into a new General with a fresh id, kept in
 * CustomizedGeneral. The static constructor calls ClearAll, so CustomInfo starts as a new randomly
 * rolled CustomGeneral and CustomizedGeneral starts as null. GenerateGeneral reads CustomInfo's
 * fields directly, so CustomInfo must not be null when it is called.
 */
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public static class CustomGeneralLogic
    {
        static CustomGeneralLogic()
        {
            ClearAll();
        }
        /// <summary>
        /// 当前生成的武将
        /// </summary>
        public static General CustomizedGeneral
        {
            get;
            private set;
        }

        /// <summary>
        /// 临时的武将
        /// </summary>
        public static CustomGeneral CustomInfo { get; set; }

        /// <summary>
        /// 创建武将
        /// </summary>
        public static void GenerateGeneral()
        {
            var generals = GameData.GetActiveGenerals();
            var lastCustom = generals.Where(g=>g.IsCustom).OrderByDescending(g => g.Id).FirstOrDefault(); //最后一个自定义 
            // New ids continue one past the highest custom id among the active generals, or start
            // at 1000 when there is none. For example, a highest custom id of 1004 gives 1005.
            short id = (lastCustom == null ? (short)1000 : (short)(lastCustom.Id+1) );

            CustomizedGeneral = new General(id, CustomInfo.Name, CustomInfo.Sex
                , CustomInfo.Stamina, CustomInfo.Force, CustomInfo.Intelligence
                , CustomInfo.Morality, (short)CustomInfo.AvatarId);
        }

        /// <summary>
        /// 清除当前武将
        /// </summary>
        public static void ClearGeneral()
        {
            CustomizedGeneral = null;
        }

        /// <summary>
        /// 清除全部
        /// </summary>
        public static void ClearAll()
        {
            CustomInfo = new CustomGeneral();
            CustomizedGeneral = null;
        }
    }
}
