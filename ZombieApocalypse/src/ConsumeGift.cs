/*
 * An AI goal that has a character use an item from its own inventory: insulin when its blood sugar
 * is at least the injection amount, or a gift it likes. IsPossible scans the inventory only while
 * the goal is inactive. OnActivate repeats the same scan to start a sub-goal for the first
 * matching item, and finishes at once if nothing matches. CanConsumeGift adds the rules that keep
 * a liked gift unused.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    internal class ConsumeGift : StateMachineGoal
    {
        public override GoalType GetGoalType() { return GoalType.ConsumeGift; }

        public ConsumeGift()
        { }

        public override bool AIOverridesControl(Character character)
        {
            // AI takes over only while nothing is attacking the character, it is in terrain, and
            // the camera is not in fly mode.
            return character.UnderAttackRefCount == 0 && character.InTerrain && !Session.Instance.GameCamera.FlyCam;
        }

        private bool CanConsumeGift(Character character, Equipment item)
        {
            // The character with UNIQUEID_EdHutchinson keeps his only ClassicNovel until
            // QUEST_DeliverNovel is discovered. With an Amount of 2 or more he may still use one.
            if (character.GetUniqueID() == Character.UNIQUEID_EdHutchinson && item.GetGameObjectType() == GameObjectType.ClassicNovel && item.Amount == 1 && !StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_DeliverNovel))
            {
                return false;
            }

            // Not if in combat!
            if ((character.IsControllableByPlayer() && character.Community.AreAnyMembersInCombat()))
            {
                return false;
            }
            return character.InTerrain;
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            // The check runs only before activation; once active, the goal stays possible until
            // its sub-goal ends.
            if (!Active)
            {
                // Without this, the goal could take a character out of direct control for a minor
                // AI action when it is not allowed.
                if (!character.CanBreakOutOfDirectControlForMinorAI())
                    return false;
                for (int i = 0; i < character.Inventory.Count; ++i)
                {
                    Equipment item = character.Inventory.GetItem(i);
                    if (item.GetGameObjectType() == GameObjectType.Insulin && character.GetBloodSugar() >= Insulin.InjectionAmount)
                    {
                        return true;
                    }
                    else if (character.LikesGift(item.GetGameObjectType()) && CanConsumeGift(character, item))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);
            // The first item in inventory order that matches wins. For each item, insulin is
            // checked before the gift rules, and the break stops any later item from replacing the
            // chosen sub-goal.
            for (int i = 0; i < character.Inventory.Count; ++i)
            {
                Equipment item = character.Inventory.GetItem(i);
                if (item is Insulin && character.GetBloodSugar() >= Insulin.InjectionAmount)
                {
                    SetSubGoal(character, parent, new MedicateSelfAnim(item as Insulin));
                    break;
                }

                if (character.LikesGift(item.GetGameObjectType()) && CanConsumeGift(character, item))
                {
                    // Cigarettes, wine and chocolates get their own goals; any other liked gift
                    // falls through to ReadGoal.
                    if (item is Cigarettes)
                    {
                        SetSubGoal(character, parent, new SmokeGoal());
                    }
                    else if (item is Wine)
                    {
                        SetSubGoal(character, parent, new DrinkGoal(item));
                    }
                    else if (item is Chocolates)
                    {
                        SetSubGoal(character, parent, new EatGoal(item));
                    }
                    else
                    {
                        SetSubGoal(character, parent, new ReadGoal(item));
                    }
                    break;
                }
            }
            // No item qualified, for example because the inventory changed since IsPossible, so
            // the goal ends without doing anything.
            if (SubGoal == null)
            {
                Finished = true;
            }
        }
    }
}
