/*
 * Builds the community info page. On the left is a scrollable list of living, non-zombie members.
 * To its right are bars that compare planted maize, beds and outhouses with recommended counts,
 * and a right-aligned column of stocked resources. Activate creates the member list container
 * once, then calls Populate. Populate clears and rebuilds every other child on each call and
 * reuses existing member widgets. Afterwards Activate selects the controlled character's widget.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class CommunityPage : InfoPage
    {
        /// <summary>
        /// Found by name through reflection; Type.GetType returns null if the name cannot be
        /// resolved.
        /// </summary>
        public static Type Type = Type.GetType("ZombieApocalypse.CommunityPage");

        Community _community;

        WidgetContainer _memberList;

        /// <summary>
        /// Translation keys are held as Jenkins hashes, computed once per class and passed to
        /// GameImpl.Translate.
        /// </summary>
        static int INFOPAGE_Community = StringUtil.JenkinsHash("INFOPAGE_Community");

        static int HUD_CropsPlanted = StringUtil.JenkinsHash("HUD_CropsPlanted");

        static int HUD_Accommodation = StringUtil.JenkinsHash("HUD_Accommodation");

        static int HUD_Outhouses = StringUtil.JenkinsHash("HUD_Outhouses");

        static int HUD_Recommended = StringUtil.JenkinsHash("HUD_Recommended");

        static int HUD_Members = StringUtil.JenkinsHash("HUD_Members");

        /// <summary>
        /// Resource kinds shown in the right-hand column, top to bottom in this order.
        /// </summary>
        static GameObjectType[] ResourceTypes = new GameObjectType[]
        {
            GameObjectType.Gold,
            GameObjectType.Insulin,
            GameObjectType.EarOfCorn,
            GameObjectType.CannedFood,
            GameObjectType.Crisps,
            GameObjectType.WoodPlanks,
            GameObjectType.ChickenWire,
            GameObjectType.Cement
        };

        public override void BuildDisplayName(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(INFOPAGE_Community));
        }

        public CommunityPage(Community community)
        {
            _community = community;
        }

        public override void Activate()
        {
            base.Activate();
            // The container is built only on first activation and kept afterwards.
            if (_memberList == null)
            {
                float y = Widget.DefaultBorderWidth * 2;
                float x = Widget.DefaultBorderWidth * 2;
                // In the editor, a label holding the community name and a colon sits above the
                // list and pushes it down by the label's height.
                if (Session.Instance.Editor)
                {
                    StringBuilder sb = new StringBuilder(50);
                    _community.BuildDisplayName(sb, true);
                    sb.Append(':');
                    WidgetText label = new WidgetText(sb, Widget.StyleType.Default);
                    label.LocalOffset = new Vector2(x, y);
                    AddChild(label);
                    y += label.Size.Y;
                }
                // The width fits one character widget with spacing on each side, and the height
                // runs down to the page bottom less two border widths.
                _memberList = new WidgetContainer(new Vector2(CharacterWidget.Width + Widget.DefaultSpacing * 2,
                                                              Size.Y - y - Widget.DefaultBorderWidth * 2));
                _memberList.Style = Widget.StyleType.Outline;
                _memberList.Scrollable = true;
                _memberList.LocalOffset = new Vector2(x, y);
                AddChild(_memberList);                               
            }

            Populate();

            // Selected changes only if the controlled character appears in this list.
            for (int i = 0; i < _memberList.Children.Count; i++)
            {
                CharacterWidget w = _memberList.Children[i] as CharacterWidget;
                if (w != null && w.Character == Session.Instance.ControlledCharacter)
                {
                    Selected = w;
                    break;
                }
            }
        }

        public override void Populate()
        {
            // Clearing all children also detaches the member list, so it is resized to the page
            // height minus four border widths and added back first.
            DeleteAllChildren();
            CalcSize();

            _memberList.Size.Y = Size.Y - Widget.DefaultBorderWidth * 4;
            AddChild(_memberList);

            float leftPadding = Widget.DefaultBorderWidth * 2;
            // The status column starts one border width right of the member list, with icons 64
            // units scaled by OldCoordinateConverter.
            float iconSize = 64 * GameImpl.Instance.OldCoordinateConverter;            
            float y = Widget.DefaultBorderWidth * 2;            
            float x = _memberList.Right() + Widget.DefaultBorderWidth;

            int totalCrops = _community.GetCurrentMaizeCropCount();
            int recommendedMaize = _community.GetDesiredMaizeCropCount(true);
            // Shown only with some maize planted and a positive target. For example, 3 planted and
            // 5 recommended give the crops label, " 3", a newline, then "(", the recommended
            // label, " 5)".
            if (totalCrops > 0 && recommendedMaize > 0)
            {
                StringBuilder sb = new StringBuilder(50);
                sb.Append(GameImpl.Translate(HUD_CropsPlanted));
                sb.Append(' ');
                sb.AppendWithoutGarbage(totalCrops);
                sb.Append('\n');
                sb.Append('(');
                sb.Append(GameImpl.Translate(HUD_Recommended));
                sb.Append(' ');
                sb.AppendWithoutGarbage(recommendedMaize);
                sb.Append(')');
                HealthBarWidget w = new HealthBarWidget(sb.ToString(), Size.X - iconSize - leftPadding - x, totalCrops, -recommendedMaize, 0f, recommendedMaize * 2, recommendedMaize, false);
                w.LocalOffset = new Vector2(x + iconSize, y);
                AddChild(w);

                WidgetImage icon = new WidgetImage(Cursor.CursorPlant, new Vector2(iconSize, iconSize));
                // Centres the icon on the bar: with a 40-high bar and a 64 icon, the icon top is y
                // − 12.
                icon.LocalOffset = new Vector2(x, y + w.Size.Y * .5f - iconSize * .5f);
                AddChild(icon);
                // Each bar shown pushes the next one down, so hidden bars leave no gap.
                y += w.Size.Y + Widget.DefaultSpacing;
            }            

            int totalBeds, recommendedBeds;
            _community.LacksSpace(out totalBeds, out recommendedBeds);
            // Unlike crops, this bar shows whenever the recommendation is positive, even at zero
            // beds.
            if (recommendedBeds > 0)
            {
                StringBuilder sb = new StringBuilder(50);
                sb.Append(GameImpl.Translate(HUD_Accommodation));
                sb.Append(' ');
                sb.AppendWithoutGarbage(totalBeds);
                sb.Append('\n');
                sb.Append('(');
                sb.Append(GameImpl.Translate(HUD_Recommended));
                sb.Append(' ');
                sb.AppendWithoutGarbage(recommendedBeds);
                sb.Append(')');

                HealthBarWidget w = new HealthBarWidget(sb.ToString(), Size.X - iconSize - leftPadding - x, totalBeds, -recommendedBeds, 0f, recommendedBeds * 2, recommendedBeds, false);
                w.LocalOffset = new Vector2(x + iconSize, y);
                AddChild(w);
                WidgetImage icon = new WidgetImage(Buildable.FindByType(GameObjectType.Shack).Icon, new Vector2(iconSize, iconSize));
                icon.LocalOffset = new Vector2(x, y + w.Size.Y * .5f - iconSize * .5f);
                AddChild(icon);
                y += w.Size.Y + Widget.DefaultSpacing;
            }

            int totalOuthouses, recommendedOuthouses;
            _community.IsUnhygienic(out totalOuthouses, out recommendedOuthouses);
            if (recommendedOuthouses > 0)
            {
                StringBuilder sb = new StringBuilder(50);
                sb.Append(GameImpl.Translate(HUD_Outhouses));
                sb.Append(' ');
                sb.AppendWithoutGarbage(totalOuthouses);
                sb.Append('\n');
                sb.Append('(');
                sb.Append(GameImpl.Translate(HUD_Recommended));
                sb.Append(' ');
                sb.AppendWithoutGarbage(recommendedOuthouses);
                sb.Append(')');

                HealthBarWidget w = new HealthBarWidget(sb.ToString(), Size.X - iconSize - leftPadding - x, totalOuthouses, -recommendedOuthouses, 0f, recommendedOuthouses * 2, recommendedOuthouses, false);
                w.LocalOffset = new Vector2(x + iconSize, y);
                AddChild(w);
                WidgetImage icon = new WidgetImage(Buildable.FindByType(GameObjectType.Outhouse).Icon, new Vector2(iconSize, iconSize));
                icon.LocalOffset = new Vector2(x, y + w.Size.Y * .5f - iconSize * .5f);
                AddChild(icon);
                y += w.Size.Y + Widget.DefaultSpacing;
            }                
            // Resource rows are right-aligned to the page edge and continue down from the y the
            // bars reached.
            x = Size.X - leftPadding;
            for (int i = 0; i < ResourceTypes.Length; i++)
            {
                Texture2D iconImg = null;
                StringBuilder sb = null;
                // The helper fills in the label text and the icon; a row is skipped on a zero
                // count or if either output is missing.
                int totalItems = _community.CountInventoryItemsOfTypeAndGetIcon(ResourceTypes[i], ref sb, ref iconImg);
                if (totalItems == 0 || sb == null || iconImg == null)
                {
                    continue;
                }
                // Each row is laid out right to left: the icon against the edge, then the label
                // ending one spacing to its left.
                float xCopy = x;
                sb.Append(':');
                sb.Append(' ');
                sb.Append(totalItems.ToString());
                WidgetImage icon = new WidgetImage(iconImg, GameImpl.Instance.ConvertOldScreenPos(new Vector2(32, 32)));
                icon.LocalOffset = new Vector2(xCopy - icon.Size.X, y);
                icon.OutlineCol = Color.White;
                AddChild(icon);
                xCopy -= icon.Size.X + Widget.DefaultSpacing;
                WidgetText label = new WidgetText(sb, Widget.StyleType.Default);
                label.LocalOffset = new Vector2(xCopy - label.Size.X, y);
                AddChild(label);
                xCopy -= label.Size.X + Widget.DefaultSpacing;
                // The row height is the taller of the label and the icon, plus spacing.
                y += (float)Math.Max(label.Size.Y, icon.Size.Y) + Widget.DefaultSpacing;
            }
                        
            // Copy existing widgets into a temp array for reuse to save creating new objects
            Widget[] widgetsCopy = new Widget[_memberList.Children.Count];
            // CreateOrRefresh picks from these detached widgets by character, and the list is
            // refilled in member order.
            _memberList.Children.CopyTo(widgetsCopy);
            _memberList.DeleteAllChildren();
            float vOffset = Widget.DefaultSpacing;
            float hOffset = Widget.DefaultSpacing;
            foreach (Character c in _community.Members)
            {
                // Dead and zombified members are left out.
                if (c.AliveAndNotZombie)
                {
                    CharacterWidget mw = CharacterWidget.CreateOrRefresh(widgetsCopy, c, null, -1, false);
                    mw.LocalOffset = new Vector2(hOffset, vOffset);
                    _memberList.AddChild(mw);

                    vOffset += mw.Size.Y + Widget.DefaultSpacing;
                }
            }
            // The height is the spacing plus each widget and its spacing; two 100-high widgets
            // with spacing 4 give 212, which sets how far the list scrolls.
            _memberList.ContentsSize = new Vector2(CharacterWidget.Width + Widget.DefaultSpacing * 2, vOffset);
        }
    }
}
