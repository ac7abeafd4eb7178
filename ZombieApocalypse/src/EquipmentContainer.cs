using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// The items a character, building, vehicle or crate holds, in the order they arrived (the
	/// "by time" sort of the inventory pages). Stackable items of one type share a single entry
	/// whose Amount grows. The items are game objects of their own; the container keeps them by
	/// reference, and the owner passed to the changing methods is the object that holds it, so a
	/// carrying character's weight and equipped item stay right.
	/// </summary>
	public class EquipmentContainer : IReflectable
	{
		/// <summary>
		/// The item types a character can hold in hand, in the order the equip-next and
		/// equip-previous buttons step through them. Invalid stands for bare fists.
		/// </summary>
		public static int[] WeaponTypes = new int[]
		{
			(int)GameObjectType.Invalid,
			(int)GameObjectType.Pistol,
			(int)GameObjectType.Shotgun,
			(int)GameObjectType.AssaultRifle,
			(int)GameObjectType.SniperRifle,
			(int)GameObjectType.RPG,
			(int)GameObjectType.MolotovCocktail,
			(int)GameObjectType.Toolbox,
			(int)GameObjectType.WateringCan,
			(int)GameObjectType.EarOfCorn,
			(int)GameObjectType.BrainScanner,
			(int)GameObjectType.SafflowerSeeds,
		};

		private List<Equipment> _items = new List<Equipment>();

		public EquipmentContainer()
		{
		}

		/// <summary>
		/// Insulin held by the player's community (its members and its buildings) against all the
		/// insulin in the world.
		/// </summary>
		public static void GetInsulinCollected(out int progress, out int required)
		{
			progress = 0;
			required = 0;

			Community player = Session.Instance.CommunityManager.PlayerCommunity;
			foreach (GameObject obj in GameObjectManager.Instance.GameObjects)
			{
				MultiTileObject holder = obj as MultiTileObject;
				if (holder == null)
					continue;

				EquipmentContainer inventory = holder.GetInventory();
				if (inventory == null)
					continue;

				int count = inventory.CountItemsOfType(GameObjectType.Insulin);
				required += count;
				if (player != null && holder.GetCommunity() == player)
					progress += count;
			}
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public Equipment GetItem(int index)
		{
			return _items[index];
		}

		public void Reflect(Reflector reflector)
		{
			reflector.AddGameObjectRefList<Equipment>(ref _items);
		}

		#region Adding and removing

		/// <summary>
		/// A stackable item joins a stack of its type that is already here (and is then deleted,
		/// as only the stack lives on); anything else is appended. An item given by another
		/// character counts as traded.
		/// </summary>
		public void Add(BasicModelObject owner, Equipment item, Character from = null)
		{
			if (from != null && from != owner)
			{
				int madeTraded;
				item.SetTraded(out madeTraded);
			}

			Equipment stack = null;
			if (item.CanBeCombined())
			{
				GameObjectType type = item.GetGameObjectType();
				for (int i = 0; i < _items.Count; ++i)
				{
					if (_items[i] != item && _items[i].GetGameObjectType() == type && _items[i].CanBeCombined())
					{
						stack = _items[i];
						break;
					}
				}
			}

			if (stack != null)
			{
				stack.CombineAmount(item);
				item.Delete();
			}
			else if (!_items.Contains(item))
			{
				_items.Add(item);
			}

			OnContentsChanged(owner);
		}

		/// <summary>
		/// Takes the item out. A character holding it in hand lets go of it, and stops wanting to
		/// hold that type when none is left.
		/// </summary>
		public void Remove(BasicModelObject owner, Equipment item)
		{
			_items.Remove(item);

			Character character = owner as Character;
			if (character != null && character.EquipedItem == item)
			{
				character.EquipedItem = null;
				if (character.DesiredEquipedWeaponType == item.GetGameObjectType() && FindItemOfType(item.GetGameObjectType()) == null)
					character.DesiredEquipedWeaponType = GameObjectType.Invalid;
			}

			OnContentsChanged(owner);
		}

		/// <summary>
		/// Takes amount units off the item's stack. Taking the whole stack (or more) removes the
		/// item itself and returns it; otherwise a new stack of the amount is split off and
		/// returned, and the rest stays here.
		/// </summary>
		public Equipment Take(BasicModelObject owner, Equipment item, int amount)
		{
			Equipment taken = item.TakeMe(amount);

			if (taken == item)
				Remove(owner, item);
			else
				OnContentsChanged(owner);

			return taken;
		}

		/// <summary>
		/// Uses up count units of the given type, stack by stack; emptied stacks are removed and
		/// deleted.
		/// </summary>
		public void UseItemOfType(BasicModelObject owner, GameObjectType type, int count)
		{
			for (int i = 0; i < _items.Count && count > 0; )
			{
				Equipment item = _items[i];
				if (item.GetGameObjectType() != type)
				{
					++i;
					continue;
				}

				int used = Math.Min(count, item.Amount);
				item.IncrementAmount(-used);
				count -= used;

				if (item.Amount <= 0)
				{
					Remove(owner, item);
					item.Delete();
				}
				else
				{
					++i;
				}
			}

			OnContentsChanged(owner);
		}

		/// <summary>
		/// Deletes every item; used when the holder itself goes.
		/// </summary>
		public void DeleteAll()
		{
			List<Equipment> items = new List<Equipment>(_items);
			_items.Clear();
			foreach (Equipment item in items)
				item.Delete();
		}

		/// <summary>
		/// Stores the weight carried and whether it is more than the character can carry.
		/// </summary>
		public void CacheEncumbered(Character c)
		{
			float weight = GetWeight();
			c.CachedInventoryWeight = weight;
			c.Encumbered = weight > c.GetMaxInventoryWeight();
		}

		private void OnContentsChanged(BasicModelObject owner)
		{
			Character character = owner as Character;
			if (character != null && character.Inventory == this)
				CacheEncumbered(character);
		}

		#endregion

		#region Weight and counts

		/// <summary>
		/// Each item's weight is per unit, so a stack weighs its unit weight times its amount.
		/// </summary>
		public float GetWeight()
		{
			return GetWeightIgnoringItem(null);
		}

		public float GetWeightIgnoringItem(Equipment ignore)
		{
			float weight = 0;
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i] != ignore)
					weight += _items[i].GetWeight() * _items[i].Amount;
			}
			return weight;
		}

		public int CountItemsOfType(GameObjectType type)
		{
			int count = 0;
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].GetGameObjectType() == type)
					count += _items[i].Amount;
			}
			return count;
		}

		public int CountDrinkItems()
		{
			int count = 0;
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].GetWater() > 0.0f)
					count += _items[i].Amount;
			}
			return count;
		}

		/// <summary>
		/// -1 when no bandage is held, as Equipment.GetBandageLevel reports for non-bandages.
		/// </summary>
		public int FindHighestBandageLevel()
		{
			int best = -1;
			for (int i = 0; i < _items.Count; ++i)
				best = Math.Max(best, _items[i].GetBandageLevel());
			return best;
		}

		public int GetGoldAmount()
		{
			return CountItemsOfType(GameObjectType.Gold);
		}

		#endregion

		#region Finding items

		public Equipment FindItemOfType(GameObjectType type)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].GetGameObjectType() == type)
					return _items[i];
			}
			return null;
		}

		public Gold GetGold()
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Gold gold = _items[i] as Gold;
				if (gold != null)
					return gold;
			}
			return null;
		}

		public Equipment GetDrink()
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].GetWater() > 0.0f)
					return _items[i];
			}
			return null;
		}

		/// <summary>
		/// The first food the eater may have from the owner's items. Unless ignoreDiabetes is set,
		/// a diabetic eater skips food worth more than their hunger (chocolates excepted), the rule
		/// Equipment.OnUsedFromInfoScreen applies; and food the owner won't part with is skipped
		/// when the eater is someone else.
		/// </summary>
		public Equipment GetFood(Character eater, Character owner, bool ignoreDiabetes)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Equipment item = _items[i];
				if (item.GetNuitrition() <= 0.0f)
					continue;

				if (!ignoreDiabetes && eater != null && eater.HasDiabetes() && item.GetNuitrition() > eater.GetHunger() && item.GetGameObjectType() != GameObjectType.Chocolates)
					continue;

				if (owner != null && owner != eater && owner.CanTransferEquipmentAway(item) != CantTransferReason.CanTransfer)
					continue;

				return item;
			}
			return null;
		}

		public Equipment GetResourceOfType(ResourceType type)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].ResourceType == type)
					return _items[i];
			}
			return null;
		}

		/// <summary>
		/// Crop seed: seed packets, or ears of corn, which are planted as maize.
		/// </summary>
		public Equipment GetSeeds()
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i] is Seeds || _items[i] is EarOfCorn)
					return _items[i];
			}
			return null;
		}

		public WateringCan GetWateringCan()
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				WateringCan can = _items[i] as WateringCan;
				if (can != null)
					return can;
			}
			return null;
		}

		public Antigen GetAntigen(InfectionType type)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Antigen antigen = _items[i] as Antigen;
				if (antigen != null && antigen.GetInfectionType() == type)
					return antigen;
			}
			return null;
		}

		/// <summary>
		/// True when an antigen held here treats one of the character's infected injuries.
		/// </summary>
		public bool HasAntigenForInjuries(Character c)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Antigen antigen = _items[i] as Antigen;
				if (antigen != null && c.HasInjuryWithInfectionType(antigen.GetInfectionType()))
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when a key here opens the object with this unique id.
		/// </summary>
		public bool HasKey(int uniqueId)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Key key = _items[i] as Key;
				if (key != null && key.UnlocksGate(uniqueId))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The backpack giving the most carry weight at this strength. ignore is left out of the
		/// choice and include is considered as if it were held, so callers can ask what the
		/// capacity would be without or with a backpack.
		/// </summary>
		public Equipment GetBestBackpack(int strength, Equipment ignore = null, Equipment include = null)
		{
			Equipment best = null;
			float bestEffect = 0;

			for (int i = 0; i <= _items.Count; ++i)
			{
				Equipment item = i < _items.Count ? _items[i] : include;
				if (item == null || item == ignore || !(item is Backpack))
					continue;

				float effect = item.GetCarryWeightEffect(strength);
				if (best == null || effect > bestEffect)
				{
					best = item;
					bestEffect = effect;
				}
			}

			return best;
		}

		#endregion

		#region Weapons and ammo

		public bool HasAnyGuns()
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i] is Gun)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rounds of the type held here; with includeAmmoInGuns the rounds loaded in guns count
		/// too.
		/// </summary>
		public int GetAmmoCountOfType(AmmoType type, bool includeAmmoInGuns)
		{
			int count = 0;
			for (int i = 0; i < _items.Count; ++i)
				count += _items[i].GetAmmoCountOfType(type, includeAmmoInGuns);
			return count;
		}

		public Ammo GetAmmoOfType(AmmoType type)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Ammo ammo = _items[i] as Ammo;
				if (ammo != null && ammo.GetAmmoType() == type)
					return ammo;
			}
			return null;
		}

		public bool HasAmmo(bool pistol, bool shotgun, bool rifle, bool sniper, bool rpg)
		{
			return (pistol && GetAmmoOfType(AmmoType.Pistol) != null) ||
				(shotgun && GetAmmoOfType(AmmoType.Shotgun) != null) ||
				(rifle && GetAmmoOfType(AmmoType.AssaultRifle) != null) ||
				(sniper && GetAmmoOfType(AmmoType.SniperRifle) != null) ||
				(rpg && GetAmmoOfType(AmmoType.RPG) != null);
		}

		/// <summary>
		/// Takes up to required rounds of the type from the ammo held here, lowering required by
		/// what was found, and returns the number taken. Stacks that run out are removed and
		/// deleted.
		/// </summary>
		public int TakeAmmoOfType(Character c, AmmoType type, ref int required)
		{
			int taken = 0;
			for (int i = 0; i < _items.Count && required > 0; )
			{
				Equipment item = _items[i];
				bool deleteMe;
				taken += item.TakeAmmoOfType(type, ref required, out deleteMe);

				if (deleteMe)
				{
					Remove(c, item);
					item.Delete();
				}
				else
				{
					++i;
				}
			}

			CacheEncumbered(c);
			return taken;
		}

		/// <summary>
		/// The gun to hold when there is nothing to shoot: the most valuable gun that can be fired
		/// now or reloaded from the ammo here. The rocket launcher is left out.
		/// </summary>
		public Gun GetBestGunForIdle(Character c)
		{
			Gun best = null;
			for (int i = 0; i < _items.Count; ++i)
			{
				Gun gun = _items[i] as Gun;
				if (gun == null || gun is RPG || !gun.CanBeEquiped(c))
					continue;

				if (gun.CurrentAmmo == 0 && GetAmmoOfType(gun.GetAmmoType()) == null)
					continue;

				if (best == null || gun.GetPrice() > best.GetPrice())
					best = gun;
			}
			return best;
		}

		/// <summary>
		/// Steps through WeaponTypes from current in the direction dir (+1 or -1), wrapping
		/// round, to the next type the character holds and can equip. Fists (Invalid) are always
		/// available, so the search ends there at the latest.
		/// </summary>
		public GameObjectType GetNextWeaponType(Character c, GameObjectType current, int dir)
		{
			int count = WeaponTypes.Length;
			int index = Array.IndexOf(WeaponTypes, (int)current);
			if (index == -1)
				index = 0;

			for (int step = 1; step < count; ++step)
			{
				int i = ((index + step * dir) % count + count) % count;
				GameObjectType type = (GameObjectType)WeaponTypes[i];

				if (type == GameObjectType.Invalid)
					return type;

				Equipment item = FindItemOfType(type);
				if (item != null && item.CanBeEquiped(c))
					return type;
			}

			return current;
		}

		#endregion
	}
}
