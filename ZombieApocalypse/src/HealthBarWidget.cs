/*
 * Draws a captioned bar for a value against a maximum. The bar can carry a shaded band for a
 * critical range, evenly spaced notch marks and an outline that flashes while the value is
 * critical. The constructor and CreateOrRefresh both end in CalcSize, which sets Size from the
 * caption and the bar width. Draw then stacks the caption, a backdrop bar, the critical band, the
 * notches and the filled bar in that order. CreateOrRefresh lets a caller rebuild a list of
 * children while reusing the widget whose caption matches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZombieApocalypse;
using GameAudioImpl = Microsoft.Xna.Framework.Audio;
using GameStorageImpl = System.IO.IsolatedStorage;

namespace ZombieApocalypse
{
    //A bar representing a value with an optional visualization for some critical value (hunger or thirst starvation)
    public class HealthBarWidget : Widget
    {
        string Caption;
        float Amount;
        /// <summary>
        /// The sign picks the rule used in Draw. A negative value means critical while Amount is
        /// below its magnitude, a positive value means critical at or above it, and zero is never
        /// critical. Only a value from zero to Full also draws the shaded band.
        /// </summary>
        float CriticalStart;
        float CriticalFull;
        float Full;
        float Notches;
        bool OneLine;

        /// <summary>
        /// Half-transparent red laid over the bar to mark the critical span.
        /// </summary>
        static Color CriticalTint = new Color(255, 0, 0, 128);

        public HealthBarWidget(string caption, float width, float amount, float criticalStart, float criticalFull, float full, float notches, bool oneLine)
        {
            Caption = caption;
            OneLine = oneLine;

            Amount = amount;
            CriticalStart = criticalStart;
            CriticalFull = criticalFull;
            Full = full;
            Notches = notches;


            CalcSize(width);
        }

        /// <summary>
        /// In one-line mode the caption is measured without wrapping and the bar sits to its right,
        /// so width is added to the caption width. Otherwise the caption wraps to width and a fixed
        /// bar strip, scaled by OldCoordinateConverter, is added below it.
        /// </summary>
        private void CalcSize(float width)
        {
            if(OneLine)
            {
                Vector2 captionSize = GameStringUtil.MeasureString(GameImpl.Instance.Miramonte, Caption, float.MaxValue);

                Size = new Vector2(captionSize.X + width, captionSize.Y);
            }
            else
            {
                Vector2 captionSize = GameStringUtil.MeasureString(GameImpl.Instance.Miramonte, Caption, width);

                Size = new Vector2(width, captionSize.Y + (GameImpl.Instance.OldCoordinateConverter * 22));
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            GameImpl game = GameImpl.Instance;

            base.Draw(spriteBatch, offset, tint);

            Vector2 localOffset = offset + LocalOffset;

            // DrawString returns the extent of the drawn text, which places the bar relative to
            // the caption.
            Vector2 p = GameStringUtil.DrawString(spriteBatch, GameImpl.Instance.Miramonte, Caption,
                Size.X, localOffset, tint, GameStringUtil.Justify.Left, 1);

            if (OneLine)
            {
                // The bar starts 4 px past the caption and is roughly centred on its height.
                localOffset.X += p.X + 4;
                localOffset.Y += p.Y / 2 - 4; 
            }
            else
            {
                localOffset.Y += p.Y + 6;
            }

            Color outlineCol = Color.White;

            // With CriticalStart -20, an Amount of 15 is critical because 15 < 20. With
            // CriticalStart 60, an Amount of 60 is critical.
            bool crit = CriticalStart < 0 ? Amount < -CriticalStart :
                CriticalStart > 0 ? Amount >= CriticalStart : false;

            if (crit)
            {
                // The cosine maps to an alpha that swings between 0 and 1, HealthBarFlashSpeed
                // times per second, so the outline pulses while critical.
                outlineCol = outlineCol.ModulateAlpha((float)Math.Cos(GameImpl.Instance.Time.TotalSeconds * Math.PI * 2 * Hud.HealthBarFlashSpeed) * 0.5f + 0.5f);
            }

            float percentage = Amount / Full;
            int length = (int)Size.X;

            // DrawHealthBar takes the position by ref, so a copy is passed. This keeps localOffset
            // fixed for the band, notches and fill drawn afterwards. The fill of 1 makes this call
            // the backdrop under every later layer.
            Vector2 localOffset2 = localOffset;
            Hud.DrawHealthBar(spriteBatch, ref localOffset2, 24, 1, length, tint);

            if(CriticalStart >= 0 && CriticalStart <= Full)
            {
                // With Size.X 200, Full 100, CriticalStart 60 and CriticalFull 80, the band starts
                // 120 px in and is 40 px long.
                float offset2 = localOffset.X + Size.X * (CriticalStart / Full);
                float length2 = Size.X * ((CriticalFull - CriticalStart) / Full);
                    spriteBatch.Draw(Hud.HealthBars, new Rectangle((int)offset2, (int)localOffset.Y, (int)length2, game.ConvertOldScreenInt(8)),
                        new Rectangle(0, 40, 128, 8), CriticalTint);
                    //Fill the rest of the health bar with red because hunger/thirst death isn't a risk all the time
                    if (CriticalFull < Full)
                    {
                        // Continuing that example, this covers from 160 px to the 200 px end: 200
                        // - 40 - 120 = 40 px.
                        spriteBatch.Draw(White, new Rectangle((int)(offset2 + length2), (int)localOffset.Y, (int)(Size.X - length2 - (offset2 - localOffset.X)), game.ConvertOldScreenInt(8)), CriticalTint);
                    }
            }
            if(Notches != 0)
            {
                // This is a truncated count of intervals, and the loop runs to it inclusive so
                // both ends get a tick. For example, Full 100 and Notches 25 give 4 intervals and
                // 5 ticks at 0, 50, 100, 150 and 200 on a 200 px bar.
                int numNotches = (int)(Full / Notches);
                for (int i = 0; i <= numNotches; i++)
                {
                    // Each tick is 2 px wide and starts above the bar, so it sticks out on both
                    // sides.
                    spriteBatch.Draw(White, new Rectangle((int)(localOffset.X + (i * Size.X / numNotches)), (int)localOffset.Y - game.ConvertOldScreenInt(4), 2, game.ConvertOldScreenInt(12)), Microsoft.Xna.Framework.Color.White);
                }
            }

            // The fill is drawn last so it sits on top. The fraction is capped at 1 so an Amount
            // above Full stays within the bar.
            Hud.DrawHealthBar(spriteBatch, ref localOffset, 16, Math.Min(percentage, 1.0f), length, outlineCol.Modulate(tint));
        }

        /// <summary>
        /// Reuses the first child of this type with an equal caption, updating its values and size
        /// in place. Otherwise it builds a new multi-line widget. A reused widget keeps whatever
        /// OneLine mode it was built with.
        /// </summary>
        public static HealthBarWidget CreateOrRefresh(Widget[] children, string caption, float amount, float criticalStart, float criticalFull, float full, float notches, float width)
        {
            HealthBarWidget ret = null;

            foreach (Widget w in children)
            {
                HealthBarWidget hbw = w as HealthBarWidget;
                if (hbw != null && hbw.Caption == caption)
                {
                    ret = hbw;
                    break;
                }
            }

            if (ret == null)
            {
                ret = new HealthBarWidget(caption, width, amount, criticalStart, criticalFull, full, notches, false);
            }
            else
            {
                ret.Amount = amount;
                ret.CriticalStart = criticalStart;
                ret.CriticalFull = criticalFull;
                ret.Full = full;
                ret.Notches = notches;
                ret.CalcSize(width);
            }

            return ret;
        }
    }
}
