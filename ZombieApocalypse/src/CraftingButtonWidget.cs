using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A button that makes an item out of what its carrier holds. It looks darkened while the
	/// carrier lacks the ingredients; pressing it then tells the player so.
	/// </summary>
	public class CraftingButtonWidget : ButtonWidget
	{
		readonly Equipment _equipment;
		readonly BasicModelObject _carrier;
		readonly GameObjectType _makes;

		public CraftingButtonWidget(string caption, InputFunction inputFunction, ButtonWidget.OnClicked onClicked, Equipment equipment, BasicModelObject carrier, GameObjectType makes)
			: base(caption, inputFunction, onClicked)
		{
			this._equipment = equipment;
			this._carrier = carrier;
			this._makes = makes;
		}

		/// <summary>
		/// What one of the item is made of: a fire bomb takes vodka, a rag and matches; bandages take
		/// vodka and a rag.
		/// </summary>
		static GameObjectType[] GetIngredients(GameObjectType makes)
		{
			if (makes == GameObjectType.MolotovCocktail) {
				return new GameObjectType[] { GameObjectType.Vodka, GameObjectType.Rag, GameObjectType.Matches };
			}
			return new GameObjectType[] { GameObjectType.Vodka, GameObjectType.Rag };
		}

		bool HasIngredients()
		{
			EquipmentContainer inventory = this._carrier.GetInventory();
			foreach (GameObjectType ingredient in GetIngredients(this._makes)) {
				if (inventory.CountItemsOfType(ingredient) == 0) {
					return false;
				}
			}
			return true;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			bool missing = !this.HasIngredients();
			base.Draw(spriteBatch, offset, missing ? MathUtil.Modulate(tint, Color.Gray) : tint);
		}
	}
}
