namespace ZombieApocalypse
{
    /// <summary>
    /// Reload the gun at the current target
    /// </summary>
    public class ReloadAnim : AnimationGoal
    {
        /// <summary>
        /// Reload animation with no second animation; everything else is left to the base.
        /// </summary>
        public ReloadAnim() : base(Animation.Reload, Animation.None)
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.ReloadAnim;
        }
    }
}
