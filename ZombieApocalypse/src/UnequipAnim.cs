namespace ZombieApocalypse
{
    public class UnequipAnim : AnimationGoal
    {
        public UnequipAnim() : base(Animation.Unequip, Animation.None)
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.UnequipAnim;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);

            // Fallback in case we're somehow unequiping something which doesn't need any animation.
            // This may be done as part of a forced equip too, which we want to be as fast as
            // possible.
            if (character.EquipedItem == null || character.EquipedItem.AnimationVariation == AnimationVariation.Default)
            {
                character.EquipedItem = null;
                Finished = true;
            }
        }
        
        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            switch (animEvent.EventType)
            {
                case AnimationEventType.Unequip:
                    // The gun check must come before the item is cleared below.
                    if (character.EquipedItem as Gun != null)
                    {
                        Session.Instance.SoundManager.PlaySound3D(SoundManager.GunUnequipSound, character.Position);
                    }

                    character.EquipedItem = null;
                    return true;
            }

            return base.OnAnimationEvent(character, parent, animEvent);
        }
    }
}
