/*
 * Shows the items of one equipment container as a scrollable, outlined vertical stack of item
 * widgets, sorted by the session's current sort key and order, and filtered for trade when a trade
 * partner is set. CreateOrRefresh either reuses a panel for the same container from a child list
 * or builds a new one, and both paths end in Populate. Populate gathers the items into a shared
 * static scratch list, scores and sorts them, and lays out their widgets top to bottom. It passes
 * the previous children on for reuse only when the sort settings match the last pass. Remove takes
 * an item out of the carrier's inventory and moves the selection to a nearby widget.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class EquipmentContainerWidget : WidgetContainer
    {
        public EquipmentContainer EquipmentContainer { get; private set; }
        public BasicModelObject Carrier { get; private set; }
        /// <summary>
        /// When non-null, Populate filters the listed items for a trade with this character and
        /// passes it on to each item widget.
        /// </summary>
        public Character TradingWith;
        /// <summary>
        /// Marks every item widget disabled and makes Draw grey out the whole panel.
        /// </summary>
        public bool Disabled = false;
        /// <summary>
        /// The sort key and order used by the last Populate; if either has changed, the old
        /// children are not offered for reuse.
        /// </summary>
        private SortBy OldSortBy;
        private SortOrder OldSortOrder;

        // Tiny helper to sort equipment by weight or value:
        static SortEquipmentBy EquipmentSorter = new SortEquipmentBy();
        /// <summary>
        /// Static, so every instance shares one scratch list; Populate clears it before filling it
        /// and again after use.
        /// </summary>
        static List<EquipmentScore> Temp = new List<EquipmentScore>();
        public class SortEquipmentBy : IComparer<EquipmentScore>
        {
            /// <summary>
            /// Orders by Score, ascending. List.Sort is not stable, so items with equal scores may
            /// not keep their container order.
            /// </summary>
            int IComparer<EquipmentScore>.Compare(EquipmentScore a, EquipmentScore b)
            {
                if (a.Score < b.Score)
                {
                    return -1;
                }
                else if (a.Score > b.Score)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        private struct EquipmentScore
        {
            public Equipment Item;
            public float Score;

            /// <summary>
            /// The score is fixed when the struct is built, from the session's sort key at that
            /// moment. For example, weight 2.5 with amount 4 scores 10 under WeightTotal. Type uses
            /// a lookup table indexed by the object type, and any other key, Time included, scores
            /// 0.
            /// </summary>
            public EquipmentScore(Equipment equipment)
            {
                Item = equipment;
                switch (Session.Instance.InventorySortBy)
                {
                    case SortBy.Weight:
                        Score = equipment.GetWeight();
                        break;
                    case SortBy.WeightTotal:
                        Score = equipment.GetWeight() * equipment.Amount;
                        break;
                    case SortBy.Value:
                        Score = equipment.GetPrice();
                        break;
                    case SortBy.ValueTotal:
                        Score = equipment.GetPrice() * equipment.Amount;
                        break;
                    case SortBy.Type:
                        Score = Equipment.EquipmentOrderLookup[(int)equipment.GetGameObjectType()];
                        break;
                    default:
                        Score = 0;
                        break;
                }
            }
        }

        // Create from existing EquipmentContainer
        public static EquipmentContainerWidget CreateOrRefresh(Widget[] children, EquipmentContainer equipmentContainer, BasicModelObject carrier, float height, Character tradingWith, bool disabled = false)
        {
            // Matches on the container reference, and the first match wins.
            EquipmentContainerWidget equipmentContainerWidget = null;
            foreach (Widget child in children)
            {
                EquipmentContainerWidget c = child as EquipmentContainerWidget;
                if ((c != null) && (c.EquipmentContainer == equipmentContainer))
                {
                    equipmentContainerWidget = c;
                    break;
                }
            }

            if (equipmentContainerWidget == null)
            {
                equipmentContainerWidget = new EquipmentContainerWidget(equipmentContainer, carrier, height, tradingWith, disabled);
            }
            else
            {
                // A reused panel keeps the carrier, height, trade partner and disabled flag it was
                // built with; only its contents are rebuilt.
                equipmentContainerWidget.Populate();
            }

            return equipmentContainerWidget;
        }

        /// <summary>
        /// Eight units of spacing, scaled by the game's coordinate converter.
        /// </summary>
        public static float InnerBorderWidth { get { return 8 * GameImpl.Instance.OldCoordinateConverter; } }
        /// <summary>
        /// Wide enough for one column of item widgets plus a border on each side.
        /// </summary>
        public static float Width { get { return EquipmentWidget.Width + InnerBorderWidth * 2; } }

        public EquipmentContainerWidget(EquipmentContainer equipmentContainer, BasicModelObject carrier, float height, Character tradingWith, bool disabled)
        {
            EquipmentContainer = equipmentContainer;
            Carrier = carrier;
            TradingWith = tradingWith;
            Disabled = disabled;
            Style = StyleType.Outline;
            Size = new Vector2(Width, height);
            Scrollable = true;
            // Runs last, after every field Populate reads has been set.
            Populate();
        }

        public override void Populate()
        {
            Widget[] oldChildrenArray;
            // Children are copied before DeleteAllChildren so the old widgets can still be passed
            // to EquipmentWidget.CreateOrRefresh below.
            if ((OldSortBy == Session.Instance.InventorySortBy) && (OldSortOrder == Session.Instance.InventorySortOrder))
            {
                oldChildrenArray = new Widget[Children.Count];
                Children.CopyTo(oldChildrenArray);
            }
            else
            {
                // An empty array means no old widget is offered for reuse.
                oldChildrenArray = new Widget[] { };
            }
            DeleteAllChildren();

            float y = InnerBorderWidth;

            // Null when the carrier is not a Character. The trade filter below calls methods on
            // it, so a trade partner requires a Character carrier.
            Character character = Carrier as Character;

            // Gather new items in Temp:
            Temp.Clear();
            for (int i = 0; i < EquipmentContainer.Count; ++i)
            {
                Equipment item = EquipmentContainer.GetItem(i);
                if (TradingWith != null)
                {
                    // Skips gold, gifts the character likes, and items whose trade price times
                    // amount falls below 1. For example, a price of 0.3 times 3 items gives 0.9,
                    // so that item is hidden.
                    if (((item is Gold) || ((character.GetInventoryItemPriceAdjustedForTrade(item, TradingWith) * item.Amount) < 1) || (character.LikesGift(item.GetGameObjectType()))))
                    {
                        continue;
                    }
                    // Members of the player's community hide water bottles; anyone else shows only
                    // items they are able to sell to that community.
                    if (character.Community == Session.Instance.CommunityManager.PlayerCommunity)
                    {
                        if (item is WaterBottle)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!character.CanSellItemToPlayerCommunity(item))
                        {
                            continue;
                        }
                    }
                }
                Temp.Add(new EquipmentScore(item));
            }

            // Sort anything we need:
            if (Session.Instance.InventorySortBy != SortBy.Time)
            {
                // Under Time no sort runs, so the items keep the container's order.
                Temp.Sort(EquipmentSorter);
            }

            // Sort descending:
            if (Session.Instance.InventorySortOrder == SortOrder.Descending)
            {
                // The sort is always ascending, so reversing gives descending; with SortBy.Time it
                // just reverses the container's order.
                Temp.Reverse();
            }

            // Add things back in in the new order:
            foreach (EquipmentScore equipmentScore in Temp)
            {
                EquipmentWidget equipmentWidget = EquipmentWidget.CreateOrRefresh(oldChildrenArray, equipmentScore.Item, Carrier, TradingWith);
                // y is the running top edge; each widget is inset from the left by the border.
                equipmentWidget.LocalOffset = new Vector2(InnerBorderWidth, y);
                if (Disabled)
                {
                    equipmentWidget.Disabled = true;
                }
                AddChild(equipmentWidget);
                // With a border of 8 and two widgets 50 tall, they sit at y 8 and 66, and y ends
                // at 124, which includes the bottom border.
                y += equipmentWidget.Size.Y + InnerBorderWidth;
            }

            // Free memory:
            Temp.Clear();

            // Saved so the next Populate can tell whether the old widgets are still valid for
            // reuse.
            OldSortBy = Session.Instance.InventorySortBy;
            OldSortOrder = Session.Instance.InventorySortOrder;

            Darken = Disabled;
            // Content height is the final y, so the scrolling area covers every row.
            ContentsSize = new Vector2(EquipmentWidget.Width + InnerBorderWidth * 2, y);
        }

        public EquipmentWidget GetEquipmentWidget(Equipment equipment)
        {
            foreach (Widget widget in Children)
            {
                EquipmentWidget e = widget as EquipmentWidget;
                if ((e != null) && (e.Equipment == equipment))
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the item of the next sibling, or of the previous one when me is last. Returns
        /// null when me is the only child or is not found, or when that neighbour is not an
        /// EquipmentWidget.
        /// </summary>
        public Equipment GetNextEquipmentToSelect(EquipmentWidget me)
        {
            for (int i = 0; i < Children.Count; ++i)
            {
                if (Children[i] == me)
                {
                    if (i < (Children.Count - 1))
                    {
                        EquipmentWidget nextWidget = Children[i + 1] as EquipmentWidget;
                        if (nextWidget == null)
                        {
                            return null;
                        }
                        return nextWidget.Equipment;
                    }
                    else if (i > 0)
                    {
                        EquipmentWidget previousWidget = Children[i - 1] as EquipmentWidget;
                        if (previousWidget == null)
                        {
                            return null;
                        }
                        return previousWidget.Equipment;
                    }
                    break;
                }
            }
            return null;
        }

        public EquipmentContainer GetContainer()
        {
            // Reads the inventory through Carrier rather than the EquipmentContainer property.
            return Carrier.GetInventory();
        }

        public void Remove(EquipmentWidget equipmentWidget)
        {
            // Read before the removal, so the selection can fall back to the same slot; it is -1
            // if the widget is not a child.
            int index = Children.IndexOf(equipmentWidget);

            // Saved before the removal for the nearest-widget fallback below.
            Vector2 globalCentre = equipmentWidget.GlobalCentre;
            GetContainer().Remove(Carrier, equipmentWidget.Equipment);
            // Flags the info screen to rebuild after the inventory change.
            Hud.Instance.InfoScreen.WantRepopulate = true;

            // Find a new thing to select:
            WidgetSelectionOwner selectionOwner = GetSelectionOwner();
            if (selectionOwner.Selected == equipmentWidget)
            {
                // Try to select the item in the same position as the one we deleted:
                if ((index >= 0) && (index < Children.Count))
                {
                    selectionOwner.Selected = Children[index];
                }
                else
                {
                    // Failing that just grab the closest thing:
                    selectionOwner.Selected = selectionOwner.FindClosestSelectableDescendant(globalCentre);
                }
            }
        }

        public override bool IsSelectable()
        {
            // The panel itself can only be selected while the selection owner is dragging.
            return IsSelectionOwnerDragging();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            if (Darken)
            {
                // Darkens by multiplying the incoming tint with gray before the base draw.
                tint = MathUtil.Modulate(tint, Color.Gray);
            }

            base.Draw(spriteBatch, offset, tint);
        }
    }
}
