/*
 * Builds a zombie's weighted candidate goals on activation and leaves choosing among them to the
 * prioritiser base. Every zombie gets idle or wander, corpse feeding, living feeding and panic.
 * Play-dead, hunter following and obeying, and conversation are added only for a matching flag,
 * community type or unique ID. Leader commands go to the first ObeyLeaderGoal among the sub-goals.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    /// <summary>
    /// A selector goal which picks between wandering, feeding on living, and feeding on 
    /// a corpse, based on its utility. 
    /// </summary>
    public class ZombieGoal : PrioritiserGoal
    {
        public ZombieGoal()
        {
        }

        public override GoalType GetGoalType()
        {
            return GoalType.ZombieGoal;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            if (character.DontWander)
            {
                AddSubGoal(new Idle(), 1f);
            }
            else
            {
                AddSubGoal(new Wander(), 1f);
            }

            AddSubGoal(new FeedOnCorpse(), 2f);
            // Weights roughly double down the list: 1 wander or idle, 2 corpse, 4 follow, 8
            // living, 16 play-dead, obey or conversation, 32 panic.
            AddSubGoal(new FeedOnLiving(), 8f);

            if (character.PlayDead)
            {
                AddSubGoal(new PlayDead(), 16f);
            }

            // Hunters are a special case, they resemble the player more.
            if (character.Community != null &&
                character.Community.CommunityType == CommunityType.HunterZombie)
            {
                AddSubGoal(new FollowGoal(), 4f);
                AddSubGoal(new ObeyLeaderGoal(), 16f);
            }

            AddSubGoal(new PanicGoal(), 32f);

            // Only the one character with this unique ID gets a conversation goal among zombies.
            if (character.GetUniqueID() == Character.UNIQUEID_CassieShort)
            {
                AddSubGoal(new Conversation(), 16f);
            }

            // Sub-goals are added before base activation runs.
            base.OnActivate(character, parent);
        }

        public override void SetLeaderCommand(Character character, Goal parent, Goal command,
            TileObject target, bool fromPlayer)
        {
            foreach (Goal g in this.SubGoals)
            {
                ObeyLeaderGoal obeyLeader = g as ObeyLeaderGoal;
                if (obeyLeader != null)
                {
                    // Passes false for fromPlayer whatever the caller gave; with no
                    // ObeyLeaderGoal, as for non-hunters, the command is dropped.
                    obeyLeader.SetCommand(character, this, command, target, false);
                    break;
                }
            }

        }
    }
}
