using ni.game.logic;
using ni.utils.str;

namespace Application
{
    /// <summary>
    /// Game tuning values of Taltedex: booster buttons, booster times and strengths, workers, popup delays.
    /// No data file holds them; the level count comes from Config/sysConfig (LevelsNumber).
    /// Times are in milliseconds. A speed boost on jobs or production multiplies a duration (0.5 = twice as fast);
    /// a run speed boost multiplies a speed.
    /// </summary>
    public static class BalanceValues
    {
        // booster buttons under the task list: Bonus1..Bonus3 (TaltedexBoosterManager handles indices 1..3)
        private const int BoosterButtonsCount = 3;

        private const int GatherBoosterTime = 15000;
        private const int RunSpeedBoosterTime = 15000;
        private const int JobSpeedBoosterTime = 15000;
        // the four below match the seconds LevelBoosterProgressPanel shows for them (15, 15, 15, 7)
        private const int WorkerRunSpeedBoosterTime = 15000;
        private const int WorkerJobSpeedBoosterTime = 15000;
        private const int WorkerAddBoosterTime = 15000;
        private const int ProductionSpeedBoosterTime = 7000;
        // the production itself is instant; the time only ends the booster (BoosterEvent finish)
        private const int ProduceBoosterTime = 1000;

        private const float CharacterRunSpeedBoost = 2f;
        private const float CharacterJobSpeedBoost = 0.5f;
        private const float WorkerRunSpeedBoost = 2f;
        private const float WorkerJobSpeedBoost = 0.5f;
        private const float ProductionSpeedBoost = 0.5f;

        // AddActorToBase adds one worker; the worker.add booster adds one and its end takes one back
        private const int DefaultWorkersAmount = 1;
        private const int ExtraWorkersAmount = 1;

        private const float NewbieThreeStarsTimeBonus = 60000f;

        // the same 200 ms the booster buttons wait before their tooltip
        private const int TooltipShowDelay = 200;
        private const int TooltipHideDelay = 100;
        private const int BoosterTooltipHideDelay = 3000;
        private const int AchieveTooltipShowTime = 5000;

        public static int GetBoosterButtonsCount()
        {
            return BoosterButtonsCount;
        }

        public static int t()
        {
            return GetBoosterButtonsCount();
        }

        /// <summary>How long the booster tooltip stays before it hides by itself.</summary>
        public static int B()
        {
            return BoosterTooltipHideDelay;
        }

        /// <summary>How long the "achievement found" window stays before it closes by itself.</summary>
        public static int GetAchieveTooltipShowTime()
        {
            return AchieveTooltipShowTime;
        }

        public static int getTooltipShowDelay()
        {
            return TooltipShowDelay;
        }

        public static int getTooltipHideDelay()
        {
            return TooltipHideDelay;
        }

        // the map popups pass these as their show and hide delays
        public static int getLeftBorder()
        {
            return getTooltipShowDelay();
        }

        public static int getRightBorder()
        {
            return getTooltipHideDelay();
        }

        // the special resource popup passes these as its show and hide delays
        public static int getMainCamera()
        {
            return getTooltipShowDelay();
        }

        public static int getMainCameraTransform()
        {
            return getTooltipHideDelay();
        }

        public static int GetGatherBoosterTime()
        {
            return GatherBoosterTime;
        }

        public static int GetRunSpeedBoosterTime()
        {
            return RunSpeedBoosterTime;
        }

        public static int GetJobSpeedBoosterTime()
        {
            return JobSpeedBoosterTime;
        }

        public static int GetWorkerRunSpeedBoosterTime()
        {
            return WorkerRunSpeedBoosterTime;
        }

        public static int GetWorkerJobSpeedBoosterTime()
        {
            return WorkerJobSpeedBoosterTime;
        }

        public static int GetWorkerAddBoosterTime()
        {
            return WorkerAddBoosterTime;
        }

        public static int GetProduceBoosterTime()
        {
            return ProduceBoosterTime;
        }

        public static int GetProductionSpeedBoosterTime()
        {
            return ProductionSpeedBoosterTime;
        }

        public static float GetCharacterRunSpeedBoost()
        {
            return CharacterRunSpeedBoost;
        }

        public static float GetCharacterJobSpeedBoost()
        {
            return CharacterJobSpeedBoost;
        }

        public static float GetWorkerRunSpeedBoost()
        {
            return WorkerRunSpeedBoost;
        }

        public static float GetWorkerJobSpeedBoost()
        {
            return WorkerJobSpeedBoost;
        }

        public static float GetProductionSpeedBoost()
        {
            return ProductionSpeedBoost;
        }

        public static int GetDefaultWorkersAmount()
        {
            return DefaultWorkersAmount;
        }

        public static int GetExtraWorkersAmount()
        {
            return ExtraWorkersAmount;
        }

        /// <summary>Milliseconds added to the three-star time in the newbie mode.</summary>
        public static float GetNewbieThreeStarsTimeBonus()
        {
            return NewbieThreeStarsTimeBonus;
        }

        /// <summary>The worker's animator: the same name as its role, as CreateBaseOfWorker does for other actors.</summary>
        public static Str GetWorkerAnimatorName()
        {
            return SystemStrings.str_worker;
        }

        /// <summary>Number of standard levels.</summary>
        public static int getLevelCount()
        {
            return Configuration.GetLevelsNumber();
        }
    }
}
