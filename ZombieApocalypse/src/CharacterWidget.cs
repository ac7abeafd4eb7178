using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// One character in a list (community members, a building's inhabitants, whom to hand an item
	/// to): the character's picture and name, and with showWeight what the character carries
	/// against what it can carry.
	/// </summary>
	public class CharacterWidget : WidgetContainer
	{
		public Character Character;
		/// <summary>
		/// The building and inhabitant slot the character is listed for; null and -1 outside a
		/// building.
		/// </summary>
		Building _building;
		int _slotIndex;
		bool _showWeight;

		public static float Width { get { return (GameImpl.Instance.LargeFonts ? 450 : 300) * GameImpl.Instance.OldCoordinateConverter; } }
		static float IconSize { get { return 64 * GameImpl.Instance.OldCoordinateConverter; } }

		public CharacterWidget(Character character, Building building, int index, bool showWeight)
		{
			this.Character = character;
			this._building = building;
			this._slotIndex = index;
			this._showWeight = showWeight;
			this.Style = StyleType.Outline;
			this.Populate();
		}

		/// <summary>
		/// Reuses the widget that showed this character (in the same slot) before the list was
		/// rebuilt, so that the selection stays on it.
		/// </summary>
		public static CharacterWidget CreateOrRefresh(Widget[] oldChildren, Character character, Building building, int index, bool showWeight)
		{
			foreach (Widget child in oldChildren) {
				CharacterWidget old = child as CharacterWidget;
				if (old != null && old.Character == character && old._building == building && old._slotIndex == index) {
					old._showWeight = showWeight;
					old.Populate();
					return old;
				}
			}
			return new CharacterWidget(character, building, index, showWeight);
		}

		public override void Populate()
		{
			this.DeleteAllChildren();

			float spacing = Widget.SmallSpacing;
			float iconSize = IconSize;
			WidgetCharacterIcon icon = new WidgetCharacterIcon(this.Character, new Vector2(iconSize, iconSize));
			icon.OutlineCol = Color.White;
			icon.LocalOffset = new Vector2(spacing, spacing);
			this.AddChild(icon);

			float textX = icon.Right() + Widget.DefaultSpacing;
			float textWidth = Width - textX - spacing;

			StringBuilder name = new StringBuilder(50);
			this.Character.BuildDisplayName(name, true);
			WidgetText nameText = new WidgetText(name, StyleType.Default);
			nameText.MaxWidth = textWidth;
			nameText.LocalOffset = new Vector2(textX, spacing);
			this.AddChild(nameText);
			float y = nameText.Bottom();

			if (this._showWeight) {
				// The weight readout alone (no title), as under an inventory list.
				InventoryTitleWidget weight = new InventoryTitleWidget(null, this.Character.Inventory.GetWeight(), this.Character.GetMaxInventoryWeight(), false, textWidth);
				weight.LocalOffset = new Vector2(textX, y + Widget.SmallSpacing);
				this.AddChild(weight);
				y = weight.Bottom();
			}

			this.Size = new Vector2(Width, Math.Max(icon.Bottom(), y) + spacing);
		}

		public override bool IsSelectable()
		{
			return true;
		}
	}
}
