using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Aim the gun at the current target, finishing when it's about to bang
    /// </summary>
    public class AimAnim : AnimationGoal
    {
        private bool _assassinate;
        public bool Success;

        public AimAnim()
        {
        }

        public AimAnim(bool assassinate) :
            base(Animation.Aim, Animation.None)
        {
            _assassinate = assassinate;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _assassinate);
            reflector.Add(ref this.Success);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.AimAnim;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            // The blend is computed before base.OnActivate, so the base starts from the current
            // aim angle.
            _blendAmount = GetAimBlendAmount(character, this.Target);
            base.OnActivate(character, parent);
        }

        public override void Update(Character character, Goal parent)
        {
            _blendAmount = GetAimBlendAmount(character, Target);
            
            base.Update(character, parent);

            // Note that we're not checking the characters target here - that's set at the behaviour
            // level. Aim only checks that the character has stayed in the right place.
            if (MathUtil.AngleDiff(character.GetFacingAngleRad(), character.DesiredFacingAngle) < Math.PI / 180.0 * 1.8)
                {
                Gun gun = character.EquipedItem as Gun;
                // The required accuracy rises with Firearms skill: 0.25 at skill 0, 0.5 at skill
                // 2.5, 0.75 at skill 5. With no gun, or when assassinating, facing alone succeeds.
                if (gun == null || _assassinate || character.GetAccuracy() >= 0.25f + 0.5f * (character.GetSkillLevelWithEffects(SkillType.Firearms) / 5.0f))
                {
                    Finished = true;
                    this.Success = true;
                }

                if (gun != null)
                {
                    float range = gun.GetRangeIncludingEffects(character);
                    Character target = this.GetTargetCharacter();
                    // No target character, or a target beyond gun range, also ends the aim.
                    // Success stays false unless it was set above.
                    if ((target == null) || (target.PosXZ - character.PosXZ).LengthSquared() > range * range)
                        Finished = true;

                }
            }
        }

        /// <summary>
        /// Returns -1 to 1: the vertical angle from eye height (1.4 times scale) to the aim point,
        /// clamped to ±45 degrees and divided by 45. For example, 22.5 degrees up gives 0.5.
        /// Without a target, Forward is used. A near-zero vector gives 0.
        /// </summary>
        static public float GetAimBlendAmount(Character character, Target target)
        {
            Vector3 f = character.Forward;

            if (target != null)
            {
                // Get a vector in the direction the character is looking.
                Vector3 charPos = character.Position + new Vector3(0.0f, 1.4f * character.Appearance.Scale, 0.0f);
                Vector3 targetPos = character.GetTargetAimPos(target, !character.DirectControlled);
                f = targetPos - charPos;
            }

            // Get the angle between zero and straight up or down, in degrees for the animation blend
            float len = f.Length();
            float angle = MathHelper.Clamp(MathHelper.ToDegrees(len > 0.001f ? (float)Math.Asin(f.Y / len) : 0.0f), -MaxDownAngle, MaxUpAngle);
            float amount = angle / (angle >= 0 ? MaxUpAngle : MaxDownAngle);

            return amount;
        }

        private static float MaxUpAngle = 45.0f, MaxDownAngle = 45.0f;
    }
}
