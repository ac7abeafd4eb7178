/*
 * Stands in the idle animation while turning the character toward the centre of a given tile. It
 * finishes once the actual facing is within 0.001 radians of the wanted angle. It reports that it
 * does not want to face the goal's target, since the tile sets the direction.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// Turn towards the given tile until tolerance reached. The characters position is same as for Idle/WatchTarget.
    /// </summary>
    public class TurnTo : AnimationGoal
    {
        TerrainCoord _tile;

        public TurnTo()
        {
        }

        public TurnTo(TerrainCoord tile) : 
            base(Animation.Idle1, Animation.CarryEquipment)
        {
            _tile = tile;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);

            reflector.Add(ref _tile);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.TurnTo;
        }

        public override bool WantFaceTarget(Character character)
        {
            return false;
        }

        public override void Update(Character character, Goal parent)
        {
            base.Update(character, parent);

            // Turn
            character.DesiredFacingAngle = MathUtil.GetAngleTo(character.Position, Terrain.Instance.GetTileCentrePos(_tile), character.DesiredFacingAngle);
            // The desired angle is recomputed every update before this check, so a moving
            // character keeps aiming at the tile centre; 0.001 radians is about 0.06 degrees.
            if (MathUtil.AngleDiff(character.DesiredFacingAngle, character.GetFacingAngleRad()) < 0.001f)
            {
                this.Finished = true;
            }
        }
    }
}
