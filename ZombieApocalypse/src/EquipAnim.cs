/*
 * Plays the equip animation for one piece of equipment. The item becomes the character's equipped
 * item at the animation's Equip event, not when the goal starts. The animation variation comes
 * from the equipment. IsPossible rejects a null Equipment, which keeps GetVariationOverride and
 * the event handler from reading a null item.
 */
namespace ZombieApocalypse
{
    public class EquipAnim : AnimationGoal
    {
        public Equipment Equipment;

        public EquipAnim()
        {
        }

        public EquipAnim(Equipment equipment) :
            base(Animation.Equip, Animation.None)
        {
            Equipment = equipment;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref this.Equipment);
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (this.Equipment == null)
            {
                return false;
            }

            return true;
        }

        public override GoalType GetGoalType()
        {
            return GoalType.EquipAnim;
        }

        public override AnimationVariation GetVariationOverride()
        {
            return this.Equipment.AnimationVariation;
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            switch (animEvent.EventType)
            {
                case AnimationEventType.Equip:
                    // The desired weapon type is updated along with the item, so both agree once
                    // the event fires.
                    character.EquipedItem = Equipment;
                    character.DesiredEquipedWeaponType = Equipment.GetGameObjectType();
                    // Only guns play the cocking sound, at the character's position; other
                    // equipment switches silently.
                    if (Equipment as Gun != null)
                    {
                        Session.Instance.SoundManager.PlaySound3D(SoundManager.GunCockSound, character.Position);
                    }
                    return true;
            }

            return base.OnAnimationEvent(character, parent, animEvent);
        }
    }
}
