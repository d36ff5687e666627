/*
 * Drives a Command through three stages, each a switch on the order id. Init checks that the order
 * is possible in the current city and presets the general filter, a cost or the actor. Prepare
 * computes any remaining cost and builds the confirmation text, ending it with the command-point
 * cost whenever no check throws. Perform applies the effect through CityLogic, GeneralLogic,
 * KingdomLogic or BattleLogic, writes ResultDescription and then subtracts the order's command
 * points. Failed checks throw GameException with a message. Search and Ally need two Perform
 * calls: the first stores an offer in Result, and the second settles it without charging points
 * again.
 */
using System;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    /// <summary>
    /// 命令逻辑
    /// </summary>
    public static class CommandLogic
    {
        /// <summary>
        /// The stages depend on one another. Prepare for CURE shows the NeedGold that Init
        /// computed, Prepare for ADVENTURE only appends to Init's text, and Prepare reads the
        /// targets and amounts that must be set before it runs.
        /// </summary>
        public static void Init(this Command command)
        {
            command._Init();
        }

        public static void Perform(this Command command)
        {
            // Stops an order from being applied twice. _Perform sets Performed at its start and
            // clears it only when Search or Ally wait for a second call.
            if (!command.Performed)
                command._Perform();
        }

        public static void Prepare(this Command command)
        {
            command._Prepare();
        }

        /// <summary>
        /// 准备命令执行
        /// </summary>
        /// <param name="command"></param>
        static void _Init(this Command command)
        {
            // Orders not listed here pass Init with no checks.
            switch (command.Order.Id)
            {
                case GameOrder.COMMAND_FARM:
                case GameOrder.COMMAND_COMMERCE:
                case GameOrder.COMMAND_POPULATION:
                case GameOrder.COMMAND_ANTIDISASTER:
                    // The four development orders share one case, so each cap check also tests the
                    // order id. For example, farm at 999 blocks farming but not commerce. All four
                    // also need at least 26 gold in the city.
                    if (command.CurrentCity.Farm >= CityLogic.MAX_FARM && command.Order.Id == GameOrder.COMMAND_FARM)
                        throw new GameException("该城市的农业已经无法发展");
                    if (command.CurrentCity.Commerce >= CityLogic.MAX_COMMERCE && command.Order.Id == GameOrder.COMMAND_COMMERCE)
                        throw new GameException("该城市的商业已经无法发展");
                    if (command.CurrentCity.AntiDisaster >= CityLogic.MAX_ANTIDISASTER && command.Order.Id == GameOrder.COMMAND_ANTIDISASTER)
                        throw new GameException("该城市的防灾已经无法发展");
                    if (command.CurrentCity.Population >= CityLogic.MAX_POPULATION && command.Order.Id == GameOrder.COMMAND_POPULATION)
                        throw new GameException("该城市的人口已经无法增加");
                    if (command.CurrentCity.Gold < 26)
                        throw new GameException("本城金钱不足,无法进行相关开发");
                    break;
                case GameOrder.COMMAND_ATTACK:
                    // Attack needs at least one connected city whose KingdomId differs from this
                    // city's. This can include a city with KingdomId 0, which Perform takes
                    // without a battle.
                    if (command.CurrentCity.ConnectedCities.Where(c => c.KingdomId != command.CurrentCity.KingdomId).Count() == 0)
                        throw new GameException("该城市不接壤任何敌方势力");
                    break;
                case GameOrder.COMMAND_ADDRECRUIT:
                    // Presets NeedArmy from CoreMethod.City_RecruitArmy, called with 0 as its
                    // second argument. Prepare later prices NeedArmy at one gold per five
                    // soldiers.
                    command.NeedArmy = CoreMethod.City_RecruitArmy(command.CurrentCity, 0);
                    break;
                case GameOrder.COMMAND_APPOINT:
                    // Appointing is refused when the city's leader is the king, and when the city
                    // has a single general, because the WithoutLeader filter set below would then
                    // offer no one.
                    if (command.CurrentCity.LeaderId == command.CurrentCity.GetKingdom().KingGeneralId)
                        throw new GameException("君主所在的城市不能任命太守");
                    if (command.CurrentCity.GetGenerals().Length == 1)
                        throw new GameException("只有一个武将的城市不能替换太守");
                    command.NeedGeneralFilter = GeneralFilter.WithoutLeader;
                    break;
                case GameOrder.COMMAND_RELIEF:
                    if (command.CurrentCity.Rule >= CityLogic.MAX_RULE)
                        throw new GameException("该城市民忠已经最高");
                    // Relief goes ahead if either gold or food is positive. Prepare then rejects a
                    // selection with neither.
                    if (command.CurrentCity.Gold <= 0 && command.CurrentCity.Food <= 0)
                        throw new GameException("该城市没有足够的资源开仓济民");
                    break;
                case GameOrder.COMMAND_STUDY:
                    // Both the check and the picker use the IntelligenceCanStudy filter, so the
                    // picker has at least one candidate whenever Init passes.
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.IntelligenceCanStudy).Count() == 0)
                        throw new GameException("该城市的武将已经无法进修了");
                    command.NeedGeneralFilter = GeneralFilter.IntelligenceCanStudy;
                    break;
                case GameOrder.COMMAND_CURE:
                    // The cure fee is fixed here, not in Prepare, and Prepare's text reads this
                    // NeedGold. Gold is checked before the city is searched for wounded generals.
                    command.NeedGold = CoreMethod.General_CureFee();
                    if (command.CurrentCity.Gold < command.NeedGold)
                        throw new GameException("该城市没有足够的费用治疗武将");
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.Wounded).Count() == 0)
                        throw new GameException("该城市的武将没有受伤的武将");
                    command.NeedGeneralFilter = GeneralFilter.Wounded;
                    break;
                case GameOrder.COMMAND_HISTORY:
                    // History is narrated by the player's king, replacing the city leader that the
                    // constructor set as the actor.
                    command.CurrentGeneral = GameData.GetGamePlay().PlayerKingdom.GetKing();
                    break;
                case GameOrder.COMMAND_REWARDMONEY:
                case GameOrder.COMMAND_REWARDTREASURE:
                    // Both reward orders need a general accepted by LoyalCanReward, plus positive
                    // gold for money or positive treasure for treasure.
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.LoyalCanReward).Count() == 0)
                        throw new GameException("该城市的武将都非常忠诚");
                    if (command.Order.Id == GameOrder.COMMAND_REWARDMONEY && command.CurrentCity.Gold <= 0)
                        throw new GameException("该城市没有足够的金进行赏赐");
                    if (command.Order.Id == GameOrder.COMMAND_REWARDTREASURE && command.CurrentCity.Treasure <= 0)
                        throw new GameException("该城市没有足够的宝进行赏赐");
                    command.NeedGeneralFilter = GeneralFilter.LoyalCanReward;
                    break;
                case GameOrder.COMMAND_SELLFOOD:
                    if (command.CurrentCity.Food <= 0)
                        throw new GameException("该城市无米可换");
                    break;
                case GameOrder.COMMAND_BUYFOOD:
                    if (command.CurrentCity.Gold <= 0)
                        throw new GameException("该城市无金可换");
                    break;
                case GameOrder.COMMAND_SELLTREASURE:
                    if (command.CurrentCity.Treasure <= 0)
                        throw new GameException("该城市无宝可换");
                    break;
                case GameOrder.COMMAND_PURCHASE_WEAPON:
                    // The purchase orders only record an equipment type here. The chosen
                    // TargetEquipment is priced and checked in Prepare.
                    command.TargetEquipmentType = EquipmentType.Blade;
                    break;
                case GameOrder.COMMAND_PURCHASE_SWORD:
                    command.TargetEquipmentType = EquipmentType.Sword;
                    break;
                case GameOrder.COMMAND_PURCHASE_SPEAR:
                    command.TargetEquipmentType = EquipmentType.Spear;
                    break;
                case GameOrder.COMMAND_PURCHASE_ARMOR:
                    command.TargetEquipmentType = EquipmentType.Armor;
                    break;
                case GameOrder.COMMAND_ATTORNEY:
                    // Resets the actor to the city's leader, replacing any general chosen earlier.
                    command.CurrentGeneral = command.CurrentCity.GetLeader();
                    break;
                case GameOrder.COMMAND_EXCHANGE_EQUIPMENT:
                    if (command.CurrentCity.GetGenerals().Length < 2)
                        throw new GameException("只有1个武将,无法交换!");
                    break;
                case GameOrder.COMMAND_ADVENTURE:
                    // Adventure needs a current encounter, whose general becomes the target. The
                    // prompt is written here because Prepare only adds the command-point suffix
                    // for this order.
                    var adventure = Logic.Adventure.Current;
                    if (adventure == null)
                        throw new GameException("未发现任何奇遇!");
                    command.TargetGeneral = adventure.AdventureGeneral;   //奇遇的异族
                    command.Description = GameUI.Success("眼前出现一个相貌独特的异族人 是否将他拦住？");
                    break;
            }
        }

        /// <summary>
        /// 准备命令执行
        /// </summary>
        static void _Prepare(this Command command)
        {
            // Each case builds Description from fields that must already be set, and some cases
            // also fix a cost. A case that throws skips the command-point suffix at the end.
            switch (command.Order.Id)
            {
                case GameOrder.COMMAND_FARM:
                    // Each development order prices its work from the actor through
                    // CoreMethod.City_DevelopmentFee. The prompt shows the actor's morality next
                    // to that cost.
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众*开*垦荒地吧(德:{0}),需要消耗{1}金?"
                        , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality)
                        , GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_COMMERCE:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众发展*商*业吧(德:{0}),需要消耗{1}金?"
                        , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality)
                        , GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_ANTIDISASTER:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众修葺*防*灾设施吧?(德:{0}),需要消耗{1}金?"
                        , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality)
                        , GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_POPULATION:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来开发城市,提高*人*口吧(德:{0}),需要消耗{1}金?"
                        , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality)
                        , GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_SEARCH:
                    // A first-stage search gets its question here. Once Perform has stored a find
                    // in Result, the offer text Perform wrote is kept and only the suffix below is
                    // added to it.
                    if (command.Result == null)
                        command.Description = string.Format("是否由我去当地搜索*金,*米,*宝或者*人*才(德:{0},智:{1})?"
                            , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Morality)
                            , GameUI.FormatPropertyForMessage(command.CurrentGeneral.Intelligence));
                    break;
                case GameOrder.COMMAND_ATTACK:
                    // TargetGenerals, TargetCity and the food and gold amounts must be chosen
                    // before this runs. TargetGenerals is only counted here.
                    command.Description = string.Format("是否确认由{0}带领的武将{1}人|携带{2}石米和{3}两金,出征{4}?"
                        , GameUI.Success(command.CurrentGeneral.Name)
                        , GameUI.Success(command.TargetGenerals.Length)
                        , GameUI.Success(command.NeedFood)
                        , GameUI.Success(command.NeedGold)
                        , GameUI.Success(command.TargetCity.Name));
                    break;
                case GameOrder.COMMAND_ADDRECRUIT:
                    // Integer division: 1,234 soldiers cost 246 gold, and fewer than 5 cost
                    // nothing. Zero soldiers means the order only redistributes existing troops.
                    command.NeedGold = command.NeedArmy / 5;
                    command.Description = command.NeedArmy > 0
                        ? string.Format("共需花费{0}招募{1}士兵,是否确认?", GameUI.Success(command.NeedGold), GameUI.Success(command.NeedArmy)) :
                        "不招募士兵,仅仅进行兵力的调整,是否继续?";
                    break;
                case GameOrder.COMMAND_SCOUT:
                    command.Description = "是否开始调查所有敌方城市的情报?";
                    break;
                case GameOrder.COMMAND_APPOINT:
                    command.Description = string.Format("任命我为本城的*太*守吗?(忠:{0})", GameUI.FormatPropertyForMessage(command.CurrentGeneral.Loyal));
                    break;
                case GameOrder.COMMAND_TRANSFER:
                    // The first selected general is the one named, so TargetGenerals must not be
                    // empty. Moving every general in the city adds a warning that the city and all
                    // its resources will be given up.
                    command.Description = string.Format("是否从{0}调派{1}等{2}员武将到{3}?"
                        , GameUI.Success(command.CurrentCity.Name), GameUI.Success(command.TargetGenerals[0].Name)
                        , GameUI.Success(command.TargetGenerals.Length), GameUI.Success(command.TargetCity.Name));
                    if (command.CurrentCity.GetGenerals().Length == command.TargetGenerals.Length)
                        command.Description += "|" + GameUI.Danger("是否确认放弃" + command.CurrentCity.Name + "和其所有的资源?");
                    break;
                case GameOrder.COMMAND_SEND:
                    // Perform rebuilds the same CityResource from the same three fields, so the
                    // amounts shown here are the ones moved unless they change in between.
                    var resource = new CityResource
                    {
                        Food = command.NeedFood,
                        Gold = command.NeedGold,
                        Treasure = command.NeedTreasure
                    };
                    command.Description = string.Format("是否确认运送{0}到{1}", GameUI.Success(resource), GameUI.Success(command.TargetCity.Name));
                    break;
                case GameOrder.COMMAND_RELIEF:
                    var relief = new CityResource
                    {
                        Food = command.NeedFood,
                        Gold = command.NeedGold
                    };
                    // Relief is rejected when neither food nor gold was chosen, as judged by
                    // CityResource.IsNothing.
                    if (relief.IsNothing())
                        throw new GameException("你没有选择任何资源!");
                    command.Description = string.Format("是否确认以{0}分发给{1}的百姓?", GameUI.Success(relief), GameUI.Success(command.CurrentCity.Name));
                    break;
                case GameOrder.COMMAND_STUDY:
                    // Study is priced from the chosen general, and the fee is checked against the
                    // city's gold before the prompt is built.
                    command.NeedGold = CoreMethod.General_StudyFee(command.CurrentGeneral);
                    if (command.CurrentCity.Gold < command.NeedGold)
                        throw new GameException("该城市无法支付学习费用");
                    command.Description = string.Format("是否确认花费{0}两金让{1}去学院读书?"
                        , GameUI.Danger(command.NeedGold), GameUI.Success(command.CurrentGeneral.Name));
                    break;
                case GameOrder.COMMAND_CURE:
                    command.Description = string.Format("是否确认花费{0}两金让{1}去医院疗伤?"
                        , GameUI.Danger(command.NeedGold), GameUI.Success(command.CurrentGeneral.Name));
                    break;
                case GameOrder.COMMAND_ALLY:
                    command.Description = string.Format("是否确认由我出使{0},和对方达成同盟协议?", GameUI.Success(command.TargetKingdom.Name));
                    break;
                case GameOrder.COMMAND_COLLECT:
                case GameOrder.COMMAND_STEALTH:
                    // Neither order may target a king. Order.Name supplies the verb in the prompt.
                    if (command.TargetGeneral.IsKing)
                        throw new GameException("君主不能被笼络或离间!");
                    command.Description = string.Format("是否确认派人{0}{1}的{2}?"
                        , command.Order.Name, GameUI.Success(command.TargetCity.Name), GameUI.Success(command.TargetGeneral.Name));
                    break;
                case GameOrder.COMMAND_HISTORY:
                    command.Description = string.Format("是否在史册上记录下我的历史?");
                    break;
                case GameOrder.COMMAND_REWARDMONEY:
                    // Reward amounts come from outside this method. Perform builds the reward from
                    // both NeedGold and NeedTreasure, whichever of the two orders it is.
                    command.Description = string.Format("是否确认以{0}两金赏赐我?", GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_REWARDTREASURE:
                    command.Description = string.Format("是否确认以{0}个宝赏赐我?", GameUI.Danger(command.NeedTreasure));
                    break;
                case GameOrder.COMMAND_SELLFOOD:
                    command.Description = string.Format("是否确认以{0}石米换取金?", GameUI.Danger(command.NeedFood));
                    break;
                case GameOrder.COMMAND_BUYFOOD:
                    command.Description = string.Format("是否确认以{0}两金换取米?", GameUI.Danger(command.NeedGold));
                    break;
                case GameOrder.COMMAND_SELLTREASURE:
                    command.Description = string.Format("是否确认以{0}个宝换取金?", GameUI.Danger(command.NeedTreasure));
                    break;
                case GameOrder.COMMAND_PURCHASE_WEAPON:
                case GameOrder.COMMAND_PURCHASE_SWORD:
                case GameOrder.COMMAND_PURCHASE_SPEAR:
                case GameOrder.COMMAND_PURCHASE_ARMOR:
                    // The equipment's PlayerPrice is checked against the city's gold.
                    if (command.CurrentCity.Gold < command.TargetEquipment.PlayerPrice)
                        throw new GameException("该城市无法支付购置费用");
                    command.Description = string.Format("是否确认花费{0}两金购置装备{1}?"
                        , GameUI.Danger(command.TargetEquipment.PlayerPrice)
                        , GameUI.Success(command.TargetEquipment.Name));
                    break;
                case GameOrder.COMMAND_ATTORNEY:
                    command.Description = string.Format("是否委任我来执行{0}本月的内政管理?", GameUI.Success(command.CurrentCity.Name));
                    break;
                case GameOrder.COMMAND_EXCHANGE_EQUIPMENT:
                    // The exchange mode must be set beforehand; None means nothing would move, so
                    // the order is rejected.
                    if (command.ExchangeEquipment == EquipmentExchangeMode.None)
                    {
                        throw new GameException("没有发生任何装备交换");
                    }
                    command.Description = string.Format("是否和{0}进行装备的交换?", GameUI.Success(command.TargetGeneral.Name));
                    break;
                case GameOrder.COMMAND_ADVENTURE:
                    break;
            }
            //命令所需命令点
            if (command.Order.NeedCommand > 0)
                command.Description += "-需消耗" + GameUI.Danger(command.Order.NeedCommand) + "命令书";
            else
                command.Description += "-*不*消*耗命令书";
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        static void _Perform(this Command command)
        {
            // Stays true except in the second stage of Search and Ally, whose command points were
            // already charged on the first call.
            bool needConsume = true;
            // Performed is set before the switch, so a GameException thrown below leaves the
            // command marked as performed and later Perform calls do nothing. No points are
            // subtracted in that case, because that happens after the switch.
            command.Performed = true;

            var general = command.CurrentGeneral;
            var order = command.Order;
            var city = command.CurrentCity;
            var gamePlay = GameData.GetGamePlay();

            var orderId = command.Order.Id;
            int result = 0;

            switch (orderId)
            {
                case GameOrder.COMMAND_FARM:
                case GameOrder.COMMAND_COMMERCE:
                case GameOrder.COMMAND_ANTIDISASTER:
                    // Three separate ifs pick the CityLogic call. Each returned gain is reported
                    // with the order's own name.
                    if (orderId == GameOrder.COMMAND_FARM)
                        result = CityLogic.DevelopFarm(city, general, command.NeedGold);
                    if (orderId == GameOrder.COMMAND_COMMERCE)
                        result = CityLogic.DevelopCommerce(city, general, command.NeedGold);
                    if (orderId == GameOrder.COMMAND_ANTIDISASTER)
                        result = CityLogic.DevelopAntiDisaster(city, general, command.NeedGold);
                    command.ResultDescription = string.Format("{0}的{1}提高了{2}点!", city.Name, order.Name, GameUI.Success(result));
                    break;
                // Population has its own case because its message does not use the order name.
                case GameOrder.COMMAND_POPULATION:
                    result = CityLogic.AddPopulation(city, general, command.NeedGold);
                    command.ResultDescription = string.Format("{0}的人口提高了{1}!", city.Name, GameUI.Success(result));
                    break;
                case GameOrder.COMMAND_SEARCH:
                    // The first call runs the search and stores the find in Result. For a general,
                    // it also writes a recruit offer with any fee. Performed is cleared after
                    // every first-stage outcome, even an empty find, so a second Perform is needed
                    // to close the command.
                    if (command.Result == null)
                    {
                        var searchResult = CityLogic.Search(city, general);
                        command.Result = searchResult;
                        if (searchResult == Resource.Empty)
                            command.ResultDescription = "非常抱歉,什么也没有找到";
                        else
                            command.ResultDescription = string.Format("经过四处寻访,我找到了{0}!", GameUI.Success(searchResult));

                        if (searchResult is GeneralResource)
                        {
                            var generalResource = searchResult as GeneralResource;
                            command.Description = string.Format("经过明察暗访,我发现了{0},是否要招募?"
                                , GameUI.Success(command.Result));
                            if (generalResource.RecruitmentFee > 0)
                                command.Description += string.Format("(需要费用{0}两金)", GameUI.Danger(generalResource.RecruitmentFee));
                        }
                        command.Performed = false;
                    }
                    else
                    {
                        // On the second call, only a found general needs action; other finds keep
                        // the ResultDescription from the first call. The fee is checked again
                        // against the city's current gold before recruiting.
                        if (command.Result is GeneralResource)
                        {
                            var generalResource = command.Result as GeneralResource;
                            if (command.CurrentCity.Gold < generalResource.RecruitmentFee)
                                throw new GameException("本城经费不够只能放弃!");
                            var succeeded = CityLogic.RecruitGeneral(city, generalResource.General, generalResource.RecruitmentFee);

                            // Switches the actor to the found general so the success text below
                            // names them.
                            command.CurrentGeneral = generalResource.General;

                            if (!succeeded)
                                command.ResultDescription = GameUI.Danger("不共戴天，后会无期！");
                            else if (string.IsNullOrEmpty(generalResource.General.Comment))
                                command.ResultDescription = string.Format("{0}愿为主公效犬马之劳!", GameUI.Success(command.CurrentGeneral.Name));
                            else
                                command.ResultDescription = GameUI.Warning(generalResource.General.Comment);
                        }
                        needConsume = false;
                    }
                    break;
                case GameOrder.COMMAND_ATTACK:
                    // The attacking side is built from the chosen food and gold, the leader's id
                    // and the ids of all selected generals.
                    var attacker = new BattleCorpsData(BattleSide.Attack, command.NeedFood, command.NeedGold
                       , general.Id, command.TargetGenerals.Select(g => g.Id).ToArray());

                    // A target with KingdomId 0 gets a Battle with no defender, marked as won by
                    // the attacker and stored in Result. Any other target starts a battle through
                    // BattleLogic, and Result is left unset.
                    if (command.TargetCity.KingdomId == 0)
                    {
                        //城市并无敌人
                        var battleData = new BattleData(BattleSide.Attack, attacker, null, command.TargetCity.Id);
                        var battle = new Battle(battleData, false);
                        battle.WinSide = BattleSide.Attack;
                        command.Result = battle;
                        command.ResultDescription = string.Format("{0}率领的军队成功占领了{1}!"
                            , GameUI.Success(general.Name), GameUI.Success(command.TargetCity.Name));
                    }
                    else
                    {
                        //创建战斗
                        BattleLogic.StartMyAttackBattle(attacker, command.TargetCity);

                        command.ResultDescription = "我军开始进攻" + GameUI.Success(command.TargetCity.Name);
                    }
                    break;
                case GameOrder.COMMAND_ADDRECRUIT:
                    // The message shows the gold returned by CityLogic.RecruitArmy, not the
                    // NeedGold that Prepare computed.
                    var cost = CityLogic.RecruitArmy(city, command.NeedArmy);
                    command.ResultDescription = command.NeedArmy > 0
                        ? string.Format("花费{0}两金招募{1}士兵,请分配预备兵!", GameUI.Success(cost), GameUI.Success(command.NeedArmy))
                        : "没有招募士兵,仅重新分配预备兵!";
                    break;
                case GameOrder.COMMAND_SCOUT:
                    command.ResultDescription = "开始对全国其他城市派出探子.";
                    break;
                // The old leader is read before AssignLeader replaces them, so the message can
                // still name them.
                case GameOrder.COMMAND_APPOINT:
                    //获得原太守
                    var formerLeader = city.GetLeader();
                    //任命太守
                    CityLogic.AssignLeader(city, general, false);
                    //原太守不满
                    command.ResultDescription = string.Format("{0}的太守现在变更为{1},{2}非常不满!"
                        , city.Name, GameUI.Success(general.Name), GameUI.Danger(formerLeader.Name));
                    break;
                case GameOrder.COMMAND_TRANSFER:
                    // As in Prepare, the message names only the first moved general and gives the
                    // count.
                    CityLogic.MoveGenerals(city, command.TargetCity, command.TargetGenerals);
                    command.ResultDescription = string.Format("{0}等{1}武将调派完毕!", GameUI.Success(command.TargetGenerals[0].Name), GameUI.Success(command.TargetGenerals.Length));
                    break;
                case GameOrder.COMMAND_SEND:
                    var resource = new CityResource
                    {
                        Food = command.NeedFood,
                        Gold = command.NeedGold,
                        Treasure = command.NeedTreasure
                    };
                    // Moves the three chosen amounts from this city to the target city through
                    // CityLogic.MoveResource.
                    CityLogic.MoveResource(city, command.TargetCity, resource);
                    command.ResultDescription = string.Format("已经把物资成功运送到{0}!", GameUI.Success(command.TargetCity.Name));
                    break;
                case GameOrder.COMMAND_RELIEF:
                    var relief = new CityResource
                    {
                        Food = command.NeedFood,
                        Gold = command.NeedGold
                    };
                    // Relief uses the chosen food and gold. GivePeople returns the rise in rule,
                    // which is shown to the player.
                    var ruleGain = CityLogic.GivePeople(city, relief);
                    command.ResultDescription = string.Format("{0}的统治上升{1}!", GameUI.Success(city.Name), GameUI.Success(ruleGain));
                    break;
                case GameOrder.COMMAND_STUDY:
                    // Acts on CurrentGeneral and reports the intelligence gain that
                    // GeneralLogic.Study returns.
                    var intelligenceGain = GeneralLogic.Study(general, true);
                    command.ResultDescription = string.Format("通过学习,{0}的智力上升{1}!", GameUI.Success(general.Name), GameUI.Success(intelligenceGain));
                    break;
                case GameOrder.COMMAND_CURE:
                    // Acts on CurrentGeneral and reports the stamina that GeneralLogic.Cure
                    // returns.
                    var staminaGain = GeneralLogic.Cure(general, true);
                    command.ResultDescription = string.Format("通过治疗,{0}的体力恢复{1}!", GameUI.Success(general.Name), GameUI.Success(staminaGain));
                    break;
                case GameOrder.COMMAND_ALLY:
                    // The first call asks the target kingdom. On agreement, the demanded tribute
                    // goes into Result and Performed is cleared for a second call. A refusal ends
                    // the command, and its points are still charged.
                    if (command.Result == null)
                    {
                        CityResource needResource;
                        var succeeded = KingdomLogic.AskAlliance(city.GetKingdom(), command.TargetKingdom, command.CurrentGeneral, out needResource);

                        if (succeeded)
                        {
                            command.Result = needResource;
                            command.Description = string.Format("{0}同意同盟,但需要我们给出{1}以示诚意!"
                                , GameUI.Success(command.TargetKingdom.Name), GameUI.Danger(needResource));
                            command.Performed = false;
                        }
                        else
                        {
                            command.ResultDescription = "非常遗憾,对方对同盟提议不感兴趣!";
                        }
                    }
                    else
                    {
                        // On the second call, the tribute stored on the first call must still be
                        // affordable, or GameException is thrown. On success, the tribute is
                        // handed to MakeAlliance and no further points are charged.
                        var tribute = command.Result as CityResource;
                        if (!CityLogic.HasResource(city, tribute))
                            throw new GameException("本城资源不够只能放弃!");
                        KingdomLogic.MakeAlliance(city.GetKingdom(), command.TargetKingdom, command.CurrentGeneral, tribute);
                        command.ResultDescription = string.Format("同盟成功,{0}与我军达成了1年的同盟!", GameUI.Success(command.TargetKingdom.Name));
                        needConsume = false;
                    }
                    break;
                case GameOrder.COMMAND_COLLECT:
                    // SowDiscord returns the drop in the target's loyalty; zero or less is
                    // reported as failure.
                    var loyaltyDrop = GeneralLogic.SowDiscord(general, command.TargetGeneral);
                    command.ResultDescription = loyaltyDrop > 0
                        ? string.Format("离间成功,降低{0}的忠诚度{1}!", GameUI.Success(command.TargetGeneral.Name), GameUI.Success(loyaltyDrop))
                        : "非常遗憾,对方不为所动!";
                    break;
                case GameOrder.COMMAND_STEALTH:
                    // InstigateDefection returns whether the target general was won over.
                    var wonOver = GeneralLogic.InstigateDefection(command.CurrentGeneral, command.TargetGeneral);
                    command.ResultDescription = wonOver
                        ? string.Format("笼络成功,{0}已经加入我军!", GameUI.Success(command.TargetGeneral.Name))
                        : "非常遗憾,对方不为所动!";
                    break;
                case GameOrder.COMMAND_HISTORY:
                    command.ResultDescription = "我的历史事迹已经载入史册!";
                    break;
                case GameOrder.COMMAND_REWARDMONEY:
                case GameOrder.COMMAND_REWARDTREASURE:
                    // Both reward orders build one CityResource from NeedGold and NeedTreasure.
                    var reward = new CityResource
                    {
                        Gold = command.NeedGold,
                        Treasure = command.NeedTreasure
                    };
                    // The sign of the result picks the message. A negative value means the general
                    // leaves, zero gives a loyal reply, and a positive value is the loyalty
                    // gained; for example, 5 is shown as an increase of 5.
                    var loyaltyChange = CityLogic.RewardGeneral(city, general, reward);
                    if (loyaltyChange < 0)
                        command.ResultDescription = string.Format("士可杀不可辱,{0}就此告别主公,另寻明主!", GameUI.Danger(general.Name));
                    else if (loyaltyChange == 0)
                        command.ResultDescription = string.Format("{0}愿为主公赴汤蹈火在所不辞!", GameUI.Success(general.Name));
                    else
                        command.ResultDescription = string.Format("多谢主公赏赐(忠诚度提高了{0})!", GameUI.Success(loyaltyChange));
                    break;
                case GameOrder.COMMAND_SELLFOOD:
                    // Each trade returns the amount the city received, and the message pairs it
                    // with the amount given.
                    var goldForFood = CityLogic.SellFood(city, command.NeedFood);
                    command.ResultDescription = string.Format("通过卖出{0}石米换取了{1}两金!", GameUI.Danger(command.NeedFood), GameUI.Success(goldForFood));
                    break;
                case GameOrder.COMMAND_BUYFOOD:
                    var foodForGold = CityLogic.BuyFood(city, command.NeedGold);
                    command.ResultDescription = string.Format("通过支付{0}两金换取了{1}石米!", GameUI.Danger(command.NeedGold), GameUI.Success(foodForGold));
                    break;
                case GameOrder.COMMAND_SELLTREASURE:
                    var goldForTreasure = CityLogic.SellTreasure(city, command.NeedTreasure);
                    command.ResultDescription = string.Format("通过卖出{0}个宝换取了{1}两金!", GameUI.Danger(command.NeedTreasure), GameUI.Success(goldForTreasure));
                    break;
                case GameOrder.COMMAND_PURCHASE_WEAPON:
                case GameOrder.COMMAND_PURCHASE_SWORD:
                case GameOrder.COMMAND_PURCHASE_SPEAR:
                case GameOrder.COMMAND_PURCHASE_ARMOR:
                    // Buys TargetEquipment for the actor, whose price Prepare checked against the
                    // city's gold.
                    GeneralLogic.PurchaseEquipment(general, command.TargetEquipment);
                    command.ResultDescription = string.Format("我已经装备了{0},多谢主公!", GameUI.Success(command.TargetEquipment.Name));
                    break;
                case GameOrder.COMMAND_ATTORNEY:
                    // Attorney acts on the whole city, and the message credits CurrentGeneral,
                    // whom Init set to the city's leader.
                    CityLogic.Attorney(command.CurrentCity);
                    command.ResultDescription = string.Format("{1}在{0}的带领下,军民一心,蓬勃发展!", GameUI.Success(command.CurrentGeneral.Name), GameUI.Warning(command.CurrentCity.Name));
                    break;
                case GameOrder.COMMAND_EXCHANGE_EQUIPMENT:
                    // A false result still reports the exchange and then adds a warning about
                    // discontent.
                    bool success = GeneralLogic.ExchangeEquipment(command.CurrentGeneral, command.TargetGeneral, command.ExchangeEquipment);
                    command.ResultDescription = string.Format("{0}和{1}交换了武器.", GameUI.Success(command.CurrentGeneral.Name), GameUI.Warning(command.TargetGeneral.Name));
                    if (!success)
                    {
                        command.ResultDescription += GameUI.Danger("部分武将非常的不满!");
                    }
                    break;
                case GameOrder.COMMAND_ADVENTURE:
                    command.ResultDescription = string.Format("\"有缘再见\" 话音未落 {0}已经消失在茫茫人群之中!", GameUI.Success(command.TargetGeneral.Name));
                    //关闭异族
                    Logic.Adventure.Close();
                    break;
                // Orders without a case still reach the command-point charge below.
                default:
                    command.ResultDescription = "错误的命令结果!";
                    break;
            }
            // Points are charged last, so an order that throws earlier in this method costs none.
            if (needConsume)
                gamePlay.CommandCount -= command.Order.NeedCommand;
        }
    }
}
