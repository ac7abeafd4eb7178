/*
 * Shows one skill of a character: its translated name, a row of level icons up to the skill's cap,
 * and a bar for progress toward the next level. Populate reads the base level and cap from the
 * character's skillset and sums the positive and negative effects for this skill. Draw colours the
 * name and icons from those totals. CreateOrRefresh reuses the child with the same skill type and
 * reruns Populate so the numbers stay current.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZombieApocalypse;
using GameAudioImpl = Microsoft.Xna.Framework.Audio;
using GameStorageImpl = System.IO.IsolatedStorage;

namespace ZombieApocalypse
{
    public class SkillWidget : WidgetContainer
    {
        private SkillType SkillType;
        private Character Character;
        private int LevelWithoutEffects;
        /// <summary>
        /// These are sums of effect values for this skill only. NegativeEffects is zero or below.
        /// </summary>
        private int PositiveEffects;
        private int NegativeEffects;
        private int Cap;

        private SkillWidget(Character character, SkillType skillType, List<SkillEffect> skillEffects, float width)
        {
            this.Character = character;
            this.SkillType = skillType;
            // The height is fixed, and the width is set only here, so a reused widget keeps its
            // first width.
            this.Size = new Vector2(width, 48 * GameImpl.Instance.OldCoordinateConverter);
            Populate(skillEffects);
        }

        private void Populate(List<SkillEffect> skillEffects)
        {
            LevelWithoutEffects = Character.Skillset.GetLevel(SkillType);
            Cap = Character.Skillset.GetCap(SkillType);

            PositiveEffects = 0;
            NegativeEffects = 0;

            for(int i=0; i<skillEffects.Count; i++)
            {
                if(skillEffects[i].SkillType == SkillType)
                {
                    if(skillEffects[i].Effect > 0)
                    {
                        PositiveEffects += skillEffects[i].Effect;
                    }
                    else if(skillEffects[i].Effect < 0)
                    {
                        NegativeEffects += skillEffects[i].Effect;
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            base.Draw(spriteBatch, offset, tint);

            Vector2 localOffset = offset + LocalOffset;

            // Red overrides green when the skill has both kinds of effect.
            Color textColor = Color.White;
            if (PositiveEffects != 0)
            {
                textColor = Color.Green;
            }
            if (NegativeEffects != 0)
            {
                textColor = Color.Red;
            }

            #region Stat and level name text

            string text = GameImpl.Translate(Skillset.GetSkillNameHash(SkillType));

            GameStringUtil.DrawString(spriteBatch, GameImpl.Instance.Miramonte, text,
               Size.X, localOffset, textColor.Modulate(tint), GameStringUtil.Justify.Left, 1);
            #endregion

            int iconWidth = GameImpl.Instance.ConvertOldScreenInt(32);
            // Each level up to the cap gets an icon. Levels at or below the base are white,
            // boosted levels green, levels past base plus boosts dark grey, and levels lost to
            // penalties dark red. For example, base 3, no boosts and effects of -1 give levels 1-2
            // white, level 3 dark red and levels 4-5 dark grey.
            for (int i = 0; i < Cap; i++)
            {
                Color c = Color.White;                
                int level = i + 1;
                if (level > LevelWithoutEffects)
                {
                    c = Color.Green;
                }
                if (level > LevelWithoutEffects + PositiveEffects)
                {
                    c = Color.DarkGray;
                }
                else if (level > LevelWithoutEffects + PositiveEffects + NegativeEffects)
                {
                    c = Color.DarkRed;
                }                
                // Slots are counted back from the right edge as if there were five. Index 0 starts
                // 5 icon widths from the right, and index 4 ends at the right edge. A cap below 5
                // leaves the right-hand slots empty.
                spriteBatch.Draw(Widget.SkillIcon, new Rectangle(((int)localOffset.X + (int)Size.X) - (iconWidth * (5-i)), (int)localOffset.Y, iconWidth, iconWidth), c);
            }

            localOffset.Y += iconWidth + Widget.SmallSpacing;

            #region Progression bar
            float progression = Character.Skillset.GetProgression(SkillType);

            // This is the fraction of the way from the base level's threshold to the next one. For
            // example, thresholds 100 and 250 with progression 175 give 0.5. At or above the cap
            // the bar is shown full.
            float percentage = LevelWithoutEffects < Cap ? (progression - Skillset.ProgressionToLevel[LevelWithoutEffects]) / (float)(Skillset.ProgressionToLevel[LevelWithoutEffects + 1] - Skillset.ProgressionToLevel[LevelWithoutEffects]) : 1.0f;
            Hud.DrawHealthBarWithBackground(spriteBatch, ref localOffset, 16, percentage, (int)Size.X, Color.White, tint, false);
            #endregion
        }

        /// <summary>
        /// Create this widget by recycling an old version of it if possible
        /// </summary>
        public static SkillWidget CreateOrRefresh(Widget[] children, Character character, SkillType skillType, List<SkillEffect> skillEffects, float width)
        {

            SkillWidget ret = null;

            foreach (Widget w in children)
            {
                SkillWidget fsw = w as SkillWidget;
                if (fsw != null && fsw.SkillType == skillType)
                {
                    ret = fsw;
                    break;
                }
            }

            if (ret == null)
            {
                ret = new SkillWidget(character, skillType, skillEffects, width);
            }

            // Character is replaced on reuse, so the widget follows whichever character is passed
            // in for this skill type.
            ret.Character = character;
            ret.Populate(skillEffects);

            return ret;
           
        }
    }
}
