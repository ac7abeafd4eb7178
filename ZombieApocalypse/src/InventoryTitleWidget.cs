/*
 * Builds the heading row of an inventory list. Optional sort controls and a title sit on the left,
 * and the carried weight against the limit sits on the right. A weight bar runs along the bottom
 * and flashes when the load is over the limit. Populate clears and recreates every child widget
 * each time it runs, so both CreateOrRefresh and the public constructor give a fully rebuilt
 * layout. The Weight and MaxWeight it stores are later read by Draw for the bar.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZombieApocalypse;
using GameAudioImpl = Microsoft.Xna.Framework.Audio;
using GameStorageImpl = System.IO.IsolatedStorage;
using CoreLib;

namespace ZombieApocalypse
{
    public class InventoryTitleWidget : WidgetContainer
    {
        static int HUD_Inventory = StringUtil.JenkinsHash("HUD_Inventory");

        string Title;
        float Weight;
        float MaxWeight;

        /// <summary>
        /// Used only by CreateOrRefresh, which calls Populate straight after.
        /// </summary>
        private InventoryTitleWidget()
        {
        }

        public static InventoryTitleWidget CreateOrRefresh(Widget[] children, string title, float weight, float maxWeight)
        {
            return CreateOrRefresh(children, title, weight, maxWeight, false);
        }

        /// <summary>
        /// Matches an existing child by title using string equality, so a null title matches a
        /// null-titled child. Whether found or new, the widget is always repopulated at
        /// EquipmentContainerWidget.Width.
        /// </summary>
        public static InventoryTitleWidget CreateOrRefresh(Widget[] children, string title, float weight, float maxWeight, bool darken)
        {
            InventoryTitleWidget ret = null;
            foreach (Widget w in children)
            {
                InventoryTitleWidget ciw = w as InventoryTitleWidget;
                if (ciw != null && ciw.Title == title)
                {
                    ret = ciw;
                    break;
                }
            }

            if (ret == null)
            {
                ret = new InventoryTitleWidget();
            }

            ret.Populate(title, weight, maxWeight, darken, EquipmentContainerWidget.Width);

            return ret;
        }

        public InventoryTitleWidget(string title, float weight, float maxWeight, bool darken, float width)
        {
            Populate(title, weight, maxWeight, darken, width);
        }

        private void Populate(string title, float weight, float maxWeight, bool darken, float width)
        {
            this.Title = title;
            this.Weight = weight;
            this.MaxWeight = maxWeight;
            this.Darken = darken;

            // Children are recreated on every call, so a reused widget doesn't collect duplicate
            // icons or text.
            DeleteAllChildren();

            // Icons are square, one line height plus 2.
            float iconWidth = GameImpl.Instance.LineHeight + 2;

            if(Title != null)
            {
                SortByIcon teaserIcon = new SortByIcon(new Vector2(iconWidth, iconWidth));
                teaserIcon.Darken = darken;
                AddChild(teaserIcon);

                SortOrderIcon addIcon = new SortOrderIcon(new Vector2(iconWidth, iconWidth));
                addIcon.Darken = darken;
                AddChild(addIcon);

                WidgetText titleText = new WidgetText(Title, Widget.StyleType.Default);
                titleText.Darken = darken;
                AddChild(titleText);

                float f = 0;
                // The icons and title run left to right from x 0, with each icon centred
                // vertically against the title text height.
                teaserIcon.LocalOffset = new Vector2(f, titleText.Size.Y * 0.5f - teaserIcon.Size.Y * 0.5f);
                f += teaserIcon.Size.X;
                addIcon.LocalOffset = new Vector2(f, titleText.Size.Y * 0.5f - addIcon.Size.Y * 0.5f);
                f += addIcon.Size.X;

                titleText.LocalOffset = new Vector2(f, 0);
            }

            // The text reads the weight, '/', the max weight, a space and the translated unit
            // label.
            StringBuilder weightClaimed = new StringBuilder(50);
            weightClaimed.AppendWithoutGarbage(weight, 2);
            weightClaimed.Append('/');
            weightClaimed.AppendWithoutGarbage(maxWeight, 2);
            weightClaimed.Append(' ');
            weightClaimed.Append(GameImpl.Translate(EquipmentWidget.HUD_lbs));

            WidgetText weightText = new WidgetText(weightClaimed, Widget.StyleType.Default);
            weightText.Darken = darken;
            AddChild(weightText);

            WidgetImage scales = new WidgetImage(Equipment.ScalesIcon, new Vector2(iconWidth, iconWidth));
            scales.OutlineCol = Color.White;
            scales.Darken = darken;
            AddChild(scales);

            // Without a title, the scales icon and weight text sit at the left. With a title, the
            // weight text is right-aligned to width and the scales icon sits just left of it, away
            // from the sort icons and title.
            if (Title == null)
            {
                scales.LocalOffset = new Vector2(0, weightText.Size.Y * 0.5f - scales.Size.Y * 0.5f);
                weightText.LocalOffset = new Vector2(scales.Right() + Widget.SmallSpacing, 0);
            }
            else
            {
                weightText.LocalOffset = new Vector2(width - weightText.Size.X, 0);
                scales.LocalOffset = new Vector2(weightText.LocalOffset.X - iconWidth - Widget.SmallSpacing, weightText.CentreY() - scales.Size.Y * 0.5f);
            }

            // The extra height below the text leaves room for the bar that Draw puts at the bottom
            // edge.
            Size = new Vector2(width, weightText.Size.Y + Widget.SmallSpacing + GameImpl.Instance.ConvertOldScreenInt(8));
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            if (Darken)
            {
                // A darkened widget draws both the container and the bar with a grey-modulated
                // tint.
                tint = tint.Modulate(Color.Gray);
            }
            
            base.Draw(spriteBatch, offset, tint);

            // The bar top is 8 above the bottom of Size, inside the space reserved in Populate.
            Vector2 pos = new Vector2(offset.X + LocalOffset.X, offset.Y + LocalOffset.Y + Size.Y - 8);
            Color outlineCol = Color.White;
            // Over the limit, the outline alpha pulses between 0 and 1, using the same flash speed
            // as the health bars.
            if (Weight > MaxWeight) 
            { 
                outlineCol=outlineCol.ModulateAlpha((float)Math.Cos(GameImpl.Instance.Time.TotalSeconds * Math.PI * (2) * (Hud.HealthBarFlashSpeed)) * 0.5f + 0.5f); 
            }

            Hud.DrawHealthBarWithBackground(spriteBatch, ref pos, 8, (Weight / MaxWeight), (int)Size.X, outlineCol, tint, false);
        }
    }
}
