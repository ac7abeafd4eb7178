/*
 * Builds quest-log rows for the HUD: a header row for a quest group, a row per quest with its
 * title, subquest lines and progress bars, and the bar widget itself. Both row types have a static
 * CreateOrRefresh that looks through an existing child array for a matching row and reuses it, so
 * repeated refreshes keep the same widget objects. Populate deletes every child and rebuilds them,
 * then sets the row height from the laid-out content, so the width must be set first. Icons follow
 * quest state: a tick when completed, a cross when failed, and a destination marker only for the
 * current active quest.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public class QuestGroupWidget : WidgetContainer
    {
        /// <summary>
        /// Used both to find an existing row in CreateOrRefresh and as the translation key for the
        /// header text.
        /// </summary>
        public int GroupHash;

        /// <summary>
        /// State and Current are set only by CreateOrRefresh before it calls Populate; the
        /// constructor leaves them at their defaults.
        /// </summary>
        private ActiveQuest.EState State;
        private bool Current;

        /// <summary>
        /// The constructor does not call Populate, so this method always calls it, on a reused row
        /// as well as a new one. A newly built row is returned but not inserted into children here.
        /// </summary>
        public static QuestGroupWidget CreateOrRefresh(Widget[] children, int groupHash, float width, ActiveQuest.EState state, bool current)
        {
            QuestGroupWidget widget = null;
            foreach (Widget child in children)
            {
                QuestGroupWidget questGroupWidget = child as QuestGroupWidget;
                if (questGroupWidget != null && questGroupWidget.GroupHash == groupHash)
                {
                    widget = questGroupWidget;
                    break;
                }
            }

            if (widget == null)
            {
                widget = new QuestGroupWidget(groupHash, width);
            }

            widget.State = state;
            widget.Current = current;
            widget.Populate();

            return widget;
        }

        public QuestGroupWidget(int groupHash, float width)
        {
            GroupHash = groupHash;

            Style = StyleType.Outline;
            Size = new Vector2(width, 0.0f);
        }

        public override bool IsSelectable()
        {
            return true;
        }

        public override void Populate()
        {
            DeleteAllChildren();

            Texture2D icon = null;
            switch (State)
            {
                // An active group gets the marker only when it is current; states not listed here
                // leave the icon null.
                case ActiveQuest.EState.Active: icon = Current ? Widget.QuestDestination : null; break;
                case ActiveQuest.EState.Completed: icon = Widget.Tick; break;
                case ActiveQuest.EState.Failed: icon = Widget.Cross; break;
            }

            float iconSize = GameImpl.Instance.OldCoordinateConverter * 32.0f;

            WidgetText text = new WidgetText(GameImpl.Translate(GroupHash), Widget.StyleType.Default);
            text.Border = new Vector2(Widget.DefaultSpacing, Widget.DefaultSpacing);
            // The text width always leaves room for the icon column, even when no icon is added.
            text.MaxWidth = Size.X - iconSize - Widget.DefaultSpacing;
            text.Darken = State != ActiveQuest.EState.Active;

            AddChild(text);

            if (icon != null)
            {
                WidgetImage image = new WidgetImage(icon, new Vector2(iconSize, iconSize));
                // Centres the icon on the text vertically; with text 40 high and an icon 32 high
                // the offset is 20 - 16 = 4.
                image.LocalOffset = new Vector2(Size.X - image.Size.X, text.Size.Y * 0.5f - image.Size.Y * 0.5f);
                AddChild(image);
            }

            Darken = State != ActiveQuest.EState.Active;
            // Row height follows the text only, so an icon taller than the text extends past the
            // row.
            Size.Y = text.Size.Y;
        }
    }

    public class QuestWidget : WidgetContainer
    {
        public ActiveQuest Quest { get; private set; }
        /// <summary>
        /// Read by IsSelectable.
        /// </summary>
        public bool Selectable = true;

        /// <summary>
        /// Rows are matched by comparing Quest with ==. A reused row is populated here, while a new
        /// row is populated by its constructor.
        /// </summary>
        public static QuestWidget CreateOrRefresh(Widget[] children, ActiveQuest quest, float width)
        {
            QuestWidget widget = null;
            foreach (Widget child in children)
            {
                QuestWidget questWidget = child as QuestWidget;
                if (questWidget != null && questWidget.Quest == quest)
                {
                    widget = questWidget;
                    break;
                }
            }

            if (widget == null)
            {
                widget = new QuestWidget(quest, width);
            }
            else
            {
                widget.Populate();
            }
            
            return widget;
        }

        public QuestWidget(ActiveQuest quest, float width)
        {
            Quest = quest;

            Style = StyleType.Outline;
            Size = new Vector2(width, 0.0f);

            Populate();
        }

        private static float SubQuestMetricBarWidth
        {
            get
            {
                return 128.0f * GameImpl.Instance.OldCoordinateConverter;
            }
        }

        public override void Populate()
        {
            DeleteAllChildren();

            Darken = Quest.State != ActiveQuest.EState.Active;

            Texture2D icon = null;
            switch (Quest.State)
            {
                case ActiveQuest.EState.Active: icon = StoryManager.Instance.CurrentQuest == Quest ? Widget.QuestDestination : null; break;
                case ActiveQuest.EState.Completed: icon = Widget.Tick; break;
                case ActiveQuest.EState.Failed: icon = Widget.Cross; break;
            }

            float spacing = Widget.DefaultSpacing;
            float y = Widget.DefaultSpacing;

            // The quest icon is drawn at twice the scaled size of the group header icon.
            float iconSize = 64.0f * GameImpl.Instance.OldCoordinateConverter;
            // Without an icon the title may use the full width minus the side spacing.
            float rightMargin = icon == null ? 0.0f : iconSize + Widget.DefaultSpacing;

            string headerDescription = GameImpl.Translate(Quest.Quest.Hash);
			if (Quest.Quest.Hash == ActiveQuest.QUEST_GiveAliceWater || Quest.Quest.Hash == ActiveQuest.QUEST_Drink)
			{
				if (Quest.State == ActiveQuest.EState.Active)
				{
					Character alice = GameObjectManager.Instance.GetObjectByUniqueID(Character.UNIQUEID_AliceIvers) as Character;
					if (alice != null)
					{
						// Bottles needed = ceil((thirst - half a day length) / water per bottle).
						// If thirst is 1.5 bottle amounts above half a day, ceil(1.5) gives 2 and
						// the plural text is used. A result of zero or less adds nothing.
						int drinkCount = (int)(Math.Ceiling((alice.GetThirst() - 0.5f * Sun.DayLengthSecs) / WaterBottle.WaterAmount));
						if (drinkCount > 1)
						{
							// The translated string carries a %1 placeholder that is replaced with
							// the count.
							headerDescription += GameImpl.Translate("HUD_BottlesRequired").Replace("%1", drinkCount.ToString());
						}
						else if (drinkCount == 1)
						{
							headerDescription += GameImpl.Translate("HUD_BottleRequired");
						}
					}
				}
			}

			WidgetText questTitle = new WidgetText(headerDescription, StyleType.Default);
			questTitle.Darken = Quest.State != ActiveQuest.EState.Active;
            questTitle.MaxWidth = Size.X - Widget.DefaultSpacing * 2.0f - rightMargin;
            questTitle.LocalOffset = new Vector2(spacing, y);
            AddChild(questTitle);

            y += questTitle.Size.Y + Widget.DefaultSpacing;

            if (Quest.Quest.SubQuests != null)
            {
                for (int i = 0; i < Quest.Quest.SubQuests.Count; i++)
                {
                    CoreLib.SubQuest subQuest = Quest.Quest.SubQuests[i];
                    WidgetText subQuestText = new WidgetText(GameImpl.Translate(subQuest.DescriptionHash), Widget.StyleType.Default);
					subQuestText.Darken = Quest.State != ActiveQuest.EState.Active;

                    if (GameImpl.Instance.LargeFonts)
                    {
                        subQuestText.MaxWidth = Size.X - Widget.DefaultSpacing * 2.0f - SubQuestMetricBarWidth - Widget.DefaultSpacing;
                        // With large fonts the subquest text ignores the icon margin, so y is
                        // pushed down by at least rightMargin to clear the icon. With no icon,
                        // rightMargin is 0 and y is unchanged.
                        y = Math.Max(y, rightMargin);
                    }
                    else
                    {
                        subQuestText.MaxWidth = questTitle.MaxWidth - SubQuestMetricBarWidth - Widget.DefaultSpacing;
                    }

                    subQuestText.LocalOffset = new Vector2(spacing, y);
                    AddChild(subQuestText);

                    int current, required;
                    StoryManager.CalcSubquestMetric(subQuest.Metric, out current, out required, false);

                    // The fill is current over required, for example 3 of 5 gives 0.6.
                    // MetricBarWidget clamps the value to 0..1.
                    MetricBarWidget metricBar = new MetricBarWidget((float)current / (float)required, SubQuestMetricBarWidth);
                    // The bar is right-aligned on the row. In large-font mode it skips the icon
                    // margin, because these lines already sit below the icon.
                    metricBar.LocalOffset = new Vector2(Size.X - (GameImpl.Instance.LargeFonts ? 0.0f : rightMargin) - SubQuestMetricBarWidth - Widget.DefaultSpacing, y + Widget.DefaultSpacing);
                    AddChild(metricBar);

                    y += subQuestText.Size.Y + Widget.DefaultSpacing;
                }
            }

            if (icon != null)
            {
                WidgetImage image = new WidgetImage(icon, new Vector2(iconSize, iconSize));
                image.LocalOffset = new Vector2(Size.X - Widget.DefaultSpacing - iconSize, Widget.DefaultSpacing);
                AddChild(image);

                // The row is made tall enough for the icon plus spacing above and below, even when
                // there are few text lines.
                y = Math.Max(y, iconSize + Widget.DefaultSpacing * 2.0f);
            }

            Size = new Vector2(Size.X, y);
        }

        public override bool IsSelectable()
        {
            return Selectable;
        }
    }

    public class MetricBarWidget : Widget
    {
        private float Amount;

        /// <summary>
        /// The fill amount is stored clamped, so Draw never sees values outside 0..1. The bar
        /// height is a fixed 8 units scaled to the screen.
        /// </summary>
        public MetricBarWidget(float amount, float width)
        {
            Amount = MathHelper.Clamp(amount, 0.0f, 1.0f);

            Size = new Vector2(width, 8.0f * GameImpl.Instance.OldCoordinateConverter);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            // The base widget is drawn first, so the bar is drawn on top of it.
            base.Draw(spriteBatch, offset, tint);

            Vector2 position = offset + LocalOffset;
            // The position is a local copy, so whatever the by-ref call does to it does not change
            // LocalOffset.
            Hud.DrawHealthBarWithBackground(spriteBatch, ref position, Amount >= 1 ? 16 : 0, Amount, (int)Size.X, Color.White, tint, false);
        }
    }
}
