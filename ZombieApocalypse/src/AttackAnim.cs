/*
 * Plays the attack animation toward the goal's target and turns its animation events into actual
 * shots or throws. As in the aim goals, the vertical aim blend is recomputed from the target on
 * activation and on every update. Fire and BurstFire events call the equipped gun's OnFired with
 * the target and this goal's two flags. A Molotov throw event calls the equipped cocktail's
 * OnThrown, and every other event goes to the base class.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Attack with our gun at the current target, assuming we're already aiming there.
    /// </summary>
    public class AttackAnim : AnimationGoal
    {
        /// <summary>
        /// Both flags are only stored, saved through Reflect and handed to Gun.OnFired when a fire
        /// event arrives.
        /// </summary>
        private bool _assassinate;
        private bool _secret;

        public AttackAnim()
        {
        }

        public AttackAnim(bool assassinate, bool secret) :
            base(Animation.Attack, Animation.None)
        {
            _assassinate = assassinate;
            _secret = secret;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _assassinate);
            reflector.Add(ref _secret);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.AttackAnim;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            _blendAmount = AimAnim.GetAimBlendAmount(character, this.Target);

            base.OnActivate(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            // Refreshed before the base update each frame, so the blend follows a target that
            // moves during the shot.
            _blendAmount = AimAnim.GetAimBlendAmount(character, this.Target);
            
            base.Update(character, parent);
        }

        public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
        {
            switch (animEvent.EventType)
            {
                case AnimationEventType.Fire:
                // BurstFire shares the Fire path; the only difference is the burst argument, which
                // is true for this event type.
                case AnimationEventType.BurstFire:
                    {
                        Gun gun = character.EquipedItem as Gun;
                        if (gun != null)
                        {
                            gun.OnFired(character, Target, (animEvent.EventType == AnimationEventType.BurstFire), _assassinate, _secret);
                        }
                        // The event counts as handled even when no gun is equipped, so it never
                        // reaches the base class.
                        return true;
                    }

                case AnimationEventType.ThrowMolotovCocktail:
                    {
                        MolotovCocktail cocktail = character.EquipedItem as MolotovCocktail;
                        if (cocktail != null)
                        {
                            cocktail.OnThrown(character, Target);
                        }
                        // Likewise handled with no cocktail equipped.
                        return true;
                    }

                default:
                    return base.OnAnimationEvent(character, parent, animEvent);
            }
        }

        public override Reaction GetReactionType()
        {
            return Reaction.Attack;
        }
    }
}
