/*
 * Makes a character smoke one cigarette from its inventory. OnActivate unequips anything in hand
 * first and then plays the smoke animation, and animation events drive the rest. Equip puts
 * cigarettes in hand, Smoke consumes one and starts a smoke effect at the mouth, and Unequip
 * empties the hand and stops feeding the effect. While the effect is set, Update adds a particle
 * at the mouth on every update, and deactivation always empties the hand.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
    class SmokeGoal : StateMachineGoal
    {
        public SmokeGoal()
        {}

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            // After the base state, adds the smoke effect to the reflected state.
            reflector.Add(ref _smokeEffect);
        }

        public override GoalType GetGoalType() { return GoalType.SmokeGoal; }

        public override void OnActivate(Character character, Goal parent)
        {
            // Start off with unequip.
            base.OnActivate(character, parent);

            if (character.EquipedItem != null)
            {
                SetSubGoal(character, parent, new UnequipAnim());
            }
            else
            {
                SetSubGoal(character, parent, new AnimationGoal(Animation.Smoke, Animation.None));
            }
        }

        public override void OnDeactivate(Character character, Goal parent)
        {
            // Empties the hand even if the goal ends before the Unequip animation event, so the
            // cigarettes are not left in hand.
            character.EquipedItem = null;
            base.OnDeactivate(character, parent);
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            if (SubGoal is UnequipAnim)
            {
                // Once the held item is put away, the smoke animation follows; other sub-goals are
                // handled by the base goal.
                return new AnimationGoal(Animation.Smoke, Animation.None);
            }               
            return base.GetNextSubGoal(character, parent);
        }

        /// <summary>
        /// Set by the Smoke event and cleared by Unequip; particles are added only while it is set.
        /// </summary>
        CigaretteSmokeEffect _smokeEffect = null;

        Vector3 GetMouthPos(Character character)
        {
            // A point 0.1 forward and 0.05 below the mouth bone.
            return character.GetBoneTransform(Bone.mouth).Translation + character.Forward * 0.1f - Vector3.Up * 0.05f;
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            switch (animEvent.EventType)
            {
            case AnimationEventType.Equip:
                // The first cigarettes found in the inventory become the held item for the
                // animation.
                character.EquipedItem = character.Inventory.FindItemOfType(GameObjectType.Cigarettes);
                break;
            case AnimationEventType.Smoke:
                OnSmoke(character);
                _smokeEffect = CigaretteSmokeEffect.Spawn(character.GetBoneTransform(Bone.mouth).Translation + character.Forward * 0.1f - Vector3.Up * 0.05f);
                break;
            case AnimationEventType.Unequip:
                character.EquipedItem = null;
                _smokeEffect = null;
                break;
            }
            
            return base.OnAnimationEvent(character, parent, animEvent);
        }

        public override void Update(Character character, Goal parent)
        {
            if (_smokeEffect != null)
            {
                _smokeEffect.AddParticle(GetMouthPos(character), character.Forward);
            }
            base.Update(character, parent);
        }

        public void OnSmoke(Character character)
        {
            Cigarettes cigarettes = character.Inventory.FindItemOfType(GameObjectType.Cigarettes) as Cigarettes;
            // Takes one cigarette from the stack. The character smokes and the taken item is
            // deleted only if Take returned something.
            Equipment smoke = character.Inventory.Take(character, cigarettes, 1);
            if (smoke != null)
            {
                character.Smoke();
                smoke.Delete();
            }
        }
    }
}
