/*
 * Holds the data describing how a character looks, plus wrappers that pair a model with its
 * texture lists. CharacterAppearance holds tones, variation indices, model choices and ten
 * face-morph slots, and passes each field by reference to a Reflector. The wrapper classes pick a
 * texture by wrapping an index around their list, so a variation number larger than the list still
 * resolves to a texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZombieApocalypse
{
	public struct FaceMorph
	{
		public FaceMorph(FaceMorphType type, float amount)
		{
			Type = type;
			Amount = amount;
		}

		public FaceMorphType Type;
		public float Amount;
	}

	public class CharacterAppearance : IReflectable
	{
		public GenderType Gender;
		public float Scale;
		public float SkinTone;
		public float EyeTone;
		public float HairTone;
		public float Wrinkles;
		public int ClothingVariation;
		public int HatVariation;
		public BodyModelType BodyType;
		public HairModelType HairType;
		public FacialHairType FacialHairType;
		/// <summary>
		/// Fixed at ten slots; both the constructor and Reflect walk its full length.
		/// </summary>
		public FaceMorph[] FaceMorphs = new FaceMorph[10];

		public CharacterAppearance()
		{
			Scale = 1f;
			CharacterModelManager morphMgr = CharacterModelManager.Instance;
			// Reads DefaultFaceMorphType by slot index, so that table must have at least as many
			// entries as FaceMorphs or this throws.
			for (int i = 0; i < FaceMorphs.Length; ++i)
			{
				FaceMorphs[i].Type = morphMgr.DefaultFaceMorphType[i];
				FaceMorphs[i].Amount = 0f;
			}
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref Gender);
			reflector.Add(ref Scale);
			reflector.Add(ref SkinTone);
			reflector.Add(ref EyeTone);
			reflector.Add(ref HairTone);
			reflector.Add(ref Wrinkles);
			reflector.Add(ref ClothingVariation);
			reflector.Add(ref HatVariation);
			reflector.Add(ref BodyType);
			reflector.Add(ref HairType);
			reflector.Add(ref FacialHairType);
			for (int i = 0; i < FaceMorphs.Length; ++i)
			{
				reflector.Add(ref FaceMorphs[i].Amount);
				reflector.Add(ref FaceMorphs[i].Type);
			}
		}
	}

	public class BaseModelWrapper
	{
		public Microsoft.Xna.Framework.Graphics.Model Model;
		public List<Microsoft.Xna.Framework.Graphics.Texture2D> Textures = new List<Microsoft.Xna.Framework.Graphics.Texture2D>();

		public Microsoft.Xna.Framework.Graphics.Texture2D GetTexture(int i)
		{
			// An empty list yields null rather than throwing. Otherwise i wraps around: with three
			// textures, i = 5 selects index 2. i must be non-negative, since a negative remainder
			// would index out of range.
			if (Textures.Count <= 0)
				return null;
			return Textures[i % Textures.Count];
		}
	}

	public class BodyModel : BaseModelWrapper
	{
		public HandsModel Hands;
	}

	public class HandsModel : BaseModelWrapper
	{
		public List<Microsoft.Xna.Framework.Graphics.Texture2D> ZombieTextures = new List<Microsoft.Xna.Framework.Graphics.Texture2D>();

		public Microsoft.Xna.Framework.Graphics.Texture2D GetZombieTexture(int i)
		{
			if (ZombieTextures.Count <= 0)
				return null;
			return ZombieTextures[i % ZombieTextures.Count];
		}
	}

	public class HairModel : BaseModelWrapper
	{
		public List<Microsoft.Xna.Framework.Graphics.Texture2D> HatTextures = new List<Microsoft.Xna.Framework.Graphics.Texture2D>();

		public Microsoft.Xna.Framework.Graphics.Texture2D GetHatTexture(int i)
		{
			if (HatTextures.Count <= 0)
				return null;
			return HatTextures[i % HatTextures.Count];
		}
	}
}
