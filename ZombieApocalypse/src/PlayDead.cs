/*
 * Keeps a character lying in the play-dead animation until it takes damage or a non-zombie
 * character it holds a target for comes close. It then switches to the get-up animation and
 * finishes once that animation ends. The character's PlayDead flag gates the goal in IsPossible.
 * The flag is cleared on getting up, whenever a next sub-goal is requested, and on deactivation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Just like Idle but looks like the guy is alive.
    /// </summary>
    public class PlayDead : StateMachineGoal
    {
        public PlayDead()
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.PlayDead;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);

            SetSubGoal(character, parent, new AnimationGoal(Animation.PlayDead, Animation.None));
        }

        public override void OnDeactivate(Character character, Goal parent)
        {
            character.PlayDead = false;
            base.OnDeactivate(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            // Checked before the base update, and returns early, so a finished get-up ends the
            // goal in that same frame.
            if (character.Animation == Animation.GetUp &&
                character.AnimationPlayer.Finished)
            {
                character.PlayDead = false;
                Finished = true;

                return;
            }

            base.Update(character, parent);

            // Scanning only happens while the play-dead animation is showing, so it stops once
            // getting up has begun.
            if (character.Animation == Animation.PlayDead)
            {
                foreach (KeyValuePair<TileObject, Target> pair in character.Targets)
                {
                    Character target = pair.Key as Character;
                    if (target != null)
                    {
                        if (!target.Zombie)
                        {
                            // Distance on the ground plane, compared squared. With WakeUpDist 2, a
                            // human 1.5 away gives 2.25 <= 4 and wakes it; one 2.5 away gives 6.25
                            // and does not.
                            if ((MathUtil.ToXZ(target.Position - character.Position).LengthSquared()) <= WakeUpDist * WakeUpDist)
                            {
                                WakeUp(character, parent);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public override void OnDamaged(Character character, Goal parent, Character source)
        {
            base.OnDamaged(character, parent, source);
            WakeUp(character, parent);
        }

        public void WakeUp(Character character, Goal parent)
        {
            // The guard keeps repeated damage or further nearby humans from restarting the get-up
            // animation.
            if (character.Animation == Animation.PlayDead)
            {
                SetSubGoal(character, parent,
                    new AnimationGoal(Animation.GetUp, Animation.None));
            }
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            // Clears the flag whenever the state machine asks for a next sub-goal, before
            // deferring to the base choice.
            character.PlayDead = false;
            return base.GetNextSubGoal(character, parent);
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (character.PlayDead == false)
            {
                return false;
            }

            return base.IsPossible(character, parent);
        }

        private static float WakeUpDist = 2f;
    }
}
