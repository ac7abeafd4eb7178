/*
 * Loads every character asset when constructed: hand, body and hair models with their texture
 * variants, plus eye, face, facial hair, decal and zombie eye textures. It also bakes the head and
 * its 32 face morph targets into GPU buffers, one holding per-vertex position deltas for each
 * morph. Each Setup* call registers a model and makes it the current target, and the Add*Texture
 * calls after it append to that model, so a variant's index is its call order. Getters turn a
 * CharacterAppearance into models, texture pairs and blend weights. The GetRandom* and PickRandom
 * methods build random appearances whose choices depend on gender, skin tone and wrinkles.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using CoreLib;
using Steamworks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion

namespace ZombieApocalypse
{
    /// <summary>
    /// All loading and GPU buffer creation happen in the constructor, so it needs a live
    /// GraphicsDevice and ContentManager; nothing in this class loads lazily afterwards.
    /// </summary>
    public class CharacterModelManager
    {
        /// <summary>
        /// Static name tables, one per appearance enum, built once by StringUtil.GetEnumNames when
        /// the type is first used; nothing in this class reads them.
        /// </summary>
        public static string[] GenderTypeNames = StringUtil.GetEnumNames<GenderType>();
        public static string[] EyeColourTypeNames = StringUtil.GetEnumNames<EyeColourType>();
        public static string[] SkinToneTypeNames = StringUtil.GetEnumNames<SkinToneType>();
        public static string[] BodyModelTypeNames = StringUtil.GetEnumNames<BodyModelType>();
        public static string[] HairModelTypeNames = StringUtil.GetEnumNames<HairModelType>();
        public static string[] FacialHairTypeNames = StringUtil.GetEnumNames<FacialHairType>();
        public static string[] InfectionTypeNames = StringUtil.GetEnumNames<InfectionType>();

        /// <summary>
        /// Stays null until a manager is constructed; each construction overwrites it, so it always
        /// refers to the most recently built instance.
        /// </summary>
        public static CharacterModelManager Instance { get; private set; }

        /// <summary>
        /// Maps each face morph type, by its integer value, to the channel it drives. It has 32
        /// entries in the same order as the morph models loaded in the constructor, so index i
        /// here, faceMorphBlock[i], FaceMorphVertexBuffer[i] and (FaceMorphType)i all describe one
        /// morph. Types that share a channel are alternatives: the 11 NoseShape entries sit at
        /// indices 4 to 14, the exact range PickRandom draws nose shapes from, and indices 2 and 3
        /// are the Fatness pair it draws for slot 1.
        /// </summary>
        public FaceMorphChannel[] FaceMorphChannelForType = new FaceMorphChannel[]
        {
            FaceMorphChannel.Features_Gender, FaceMorphChannel.Features_Gender,
            FaceMorphChannel.Features_Fatness, FaceMorphChannel.Features_Fatness,
            FaceMorphChannel.Features_NoseShape, FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_NoseShape, FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_NoseShape, FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_NoseShape, FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_NoseShape, FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_NoseShape,
            FaceMorphChannel.Features_EyesShape, FaceMorphChannel.Features_EyesShape,
            FaceMorphChannel.Features_EyesShape,
            FaceMorphChannel.Features_Flatness,
            FaceMorphChannel.Expression_Mouth, FaceMorphChannel.Expression_Mouth,
            FaceMorphChannel.Expression_Mouth, FaceMorphChannel.Expression_Mouth,
            FaceMorphChannel.Expression_Mouth,
            FaceMorphChannel.Expression_Eyebrows, FaceMorphChannel.Expression_Eyebrows,
            FaceMorphChannel.Expression_Eyebrows, FaceMorphChannel.Expression_Eyebrows,
            FaceMorphChannel.Expression_Eyebrows,
            FaceMorphChannel.Speaking_MouthOpen, FaceMorphChannel.Speaking_MouthOpenPursed,
            FaceMorphChannel.Blinking,
        };

        /// <summary>
        /// Hair tint table read by GetHairColour, which takes the floor and ceiling of a tone
        /// modulo the table length of 6. Whole tones land on a single entry and fractional tones
        /// blend two neighbours. Each channel is a 0 to 255 byte value scaled into 0 to 1, with
        /// alpha fixed at 1.
        /// </summary>
        public Vector4[] HairColour = new Vector4[]
        {
            new Vector4( 27.0f / 255.0f,  27.0f / 255.0f,  27.0f / 255.0f, 1.0f),
            new Vector4( 78.0f / 255.0f,  59.0f / 255.0f,  37.0f / 255.0f, 1.0f),
            new Vector4( 97.0f / 255.0f,  43.0f / 255.0f,  17.0f / 255.0f, 1.0f),
            new Vector4(194.0f / 255.0f, 166.0f / 255.0f, 108.0f / 255.0f, 1.0f),
            new Vector4(164.0f / 255.0f, 137.0f / 255.0f,  93.0f / 255.0f, 1.0f),

            new Vector4(181.0f / 255.0f, 181.0f / 255.0f, 181.0f / 255.0f, 1.0f),

        };

        /// <summary>
        /// For each of the first ten channels, the lowest morph type index that drives it. The
        /// constructor fills it from FaceMorphChannelForType.
        /// </summary>
        public FaceMorphType[] DefaultFaceMorphType = new FaceMorphType[10];

        /// <summary>
        /// Base head vertices from the combined head mesh, stored in the format without a binormal.
        /// </summary>
        public VertexBuffer FaceBaseVertexBuffer;
        /// <summary>
        /// Index buffer for the combined head mesh. Every morph buffer is vertex-aligned with
        /// FaceBaseVertexBuffer, so this one set of indices serves all of them.
        /// </summary>
        public IndexBuffer FaceIndexBuffer;
        /// <summary>
        /// One delta buffer per morph type, sized to match faceMorphBlock and
        /// FaceMorphChannelForType. Each holds one Vector3 per base head vertex.
        /// </summary>
        public VertexBuffer[] FaceMorphVertexBuffer
            = new VertexBuffer[32];

        public Model Eyes;
        /// <summary>
        /// Base head model; HeadMesh is its first mesh, the only one the face building reads.
        /// </summary>
        public Model Head;
        public ModelMesh HeadMesh;

        /// <summary>
        /// Sixteen eye textures indexed by eye tone modulo 16 in GetEyeTexture.
        /// </summary>
        public Texture2D[] EyeTextures = new Texture2D[16];
        public Texture2D[,,] FaceTextures = new Texture2D[2, 2, 8]; // zombie, gender, skin tone
        /// <summary>
        /// Indexed by (int)FacialHairType; the constructor registers ten types, nine male and one
        /// female.
        /// </summary>
        public Texture2D[] FacialHairTextures = new Texture2D[10];
        /// <summary>
        /// The constructor fills slots 0 to 4 by explicit index.
        /// </summary>
        public Texture2D[] ZombieEyeTextures = new Texture2D[6];
        public Texture2D WrinkleTexture;
        /// <summary>
        /// The constructor fills each slot i from a path ending in i + 1, so resizing either decal
        /// array changes which numbered assets load.
        /// </summary>
        public Texture2D[] BloodDecalTexture = new Texture2D[4];
        public Texture2D[] BandageDecalTexture = new Texture2D[1];

        /// <summary>
        /// Indexed by (int)HandsModelType. The constructor registers four entries, including a None
        /// entry that has no model loaded.
        /// </summary>
        public HandsModel[] HandsModels = new HandsModel[4];
        /// <summary>
        /// Indexed by (int)BodyModelType; the constructor registers ten body types.
        /// </summary>
        public BodyModel[] BodyModels = new BodyModel[10];
        /// <summary>
        /// Indexed by (int)HairModelType; the constructor registers seventeen hair types.
        /// </summary>
        public HairModel[] HairModels = new HairModel[17];

        /// <summary>
        /// The model most recently registered by a Setup* method. AddTexture, AddZombieTexture and
        /// AddHatTexture append to it, so each Add call belongs to the nearest Setup* call above
        /// it.
        /// </summary>
        private BaseModelWrapper LastModel;

        /// <summary>
        /// Per-gender pools for random picks. Only setups whose gender is below GenderType.Count
        /// join a pool. Types registered with Count are loaded but never drawn from these lists:
        /// the hazmat and suit-and-tie bodies, and the afro, African short and hazmat hair.
        /// </summary>
        private List<BodyModelType>[] BodyTypeByGender = new List<BodyModelType>[2];
        private List<HairModelType>[] HairTypeByGender = new List<HairModelType>[2];
        private List<FacialHairType>[] FacialHairTypeByGender = new List<FacialHairType>[2];

        /// <summary>
        /// One generator serves every random pick, so the appearances produced depend on the order
        /// of calls into this class.
        /// </summary>
        private Random Rand = new Random();

        /// <summary>
        /// Order matters here. Hands models come before bodies, because SetupBodyModel looks them
        /// up by HandsModelType at that moment. Each Setup* call comes before the Add*Texture calls
        /// meant for it. The face morph work runs last, inside the timed block.
        /// </summary>
        public CharacterModelManager( GraphicsDevice graphicsDevice, ContentManager content )
        {
            // Set before any loading, so Instance already points here even if a later content load
            // throws.
            Instance = this;

            // FaceMorphChannelForType is a field initializer, so it is filled before this
            // constructor body runs and can be searched here.
            for (int i = 0; i < 10; i++)
            {
                DefaultFaceMorphType[i] = GetFirstFaceMorphTypeForChannel((FaceMorphChannel)i);
            }

            // Two slots, one per gender value; the lists must exist before any Setup* call adds a
            // type to them.
            for (int i = 0; i < 2; i++)
            {
                BodyTypeByGender[i] = new List<BodyModelType>();
                HairTypeByGender[i] = new List<HairModelType>();
                FacialHairTypeByGender[i] = new List<FacialHairType>();
            }

            // Each hands model gets eight normal textures, then eight zombie textures, in skin
            // tone order. GetHandsTexture picks entries by the floor and ceiling of SkinTone, so
            // position k in each list serves skin tone k. Slots 0 and 1 both load the plain Hands
            // asset.
            SetupHandsModel( content, HandsModelType.Hands, @"Models\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Tanned" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Pale" );
            AddTexture( content, @"Textures\Character\Hands_Chinese" );
            AddTexture( content, @"Textures\Character\Hands_Hispanic" );
            AddTexture( content, @"Textures\Character\Hands_Indian" );
            AddTexture( content, @"Textures\Character\Hands_African" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Tanned" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Pale" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Chinese" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Hispanic" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Indian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_African" );

            // Bare-arm variant for male short-sleeved bodies, with the same sixteen textures in
            // the same tone order as the hands model.
            SetupHandsModel( content, HandsModelType.Arms_Male, @"Models\Character\Arms_Male" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Tanned" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Pale" );
            AddTexture( content, @"Textures\Character\Hands_Chinese" );
            AddTexture( content, @"Textures\Character\Hands_Hispanic" );
            AddTexture( content, @"Textures\Character\Hands_Indian" );
            AddTexture( content, @"Textures\Character\Hands_African" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Tanned" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Pale" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Chinese" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Hispanic" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Indian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_African" );

            // Bare-arm variant for female short-sleeved bodies, again with the sixteen hands
            // textures in tone order.
            SetupHandsModel( content, HandsModelType.Arms_Female, @"Models\Character\Arms_Female" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Tanned" );
            AddTexture( content, @"Textures\Character\Hands_Caucasian_Pale" );
            AddTexture( content, @"Textures\Character\Hands_Chinese" );
            AddTexture( content, @"Textures\Character\Hands_Hispanic" );
            AddTexture( content, @"Textures\Character\Hands_Indian" );
            AddTexture( content, @"Textures\Character\Hands_African" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Tanned" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Caucasian_Pale" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Chinese" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Hispanic" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_Indian" );
            AddZombieTexture( content, @"Textures\Character\Hands_Zombie_African" );

            // Registered with no model loaded, so bodies that point at None still receive a
            // HandsModel object instead of a null slot.
            SetupHandsModel( content, HandsModelType.None, null );

            // The textures added after each body setup become its clothing variations, and
            // GetRandomClothingVariation draws uniformly from 0 up to their count. This suit has
            // six.
            SetupBodyModel( content, GenderType.Male, BodyModelType.Male_Suit,
                @"Models\Character\MaleBodySuit", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\MaleBodySuit" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Checked" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Black" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Brown" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Red" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_White" );

            // Long-sleeved shirt with eleven variations; it shows only hands, while its
            // short-sleeved siblings below use Arms_Male.
            SetupBodyModel( content, GenderType.Male, BodyModelType.Male_Shirt,
                @"Models\Character\Body_Male_Shirt", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Black" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Brown" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Grey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_White" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan3" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey2" );

            // Short-sleeved shirt: same eleven textures as the long-sleeved one, with the male
            // bare-arm model for exposed skin.
            SetupBodyModel( content, GenderType.Male, BodyModelType.Male_Shirt_ShortSleeved,
                @"Models\Character\Body_Male_Shirt_ShortSleeved", HandsModelType.Arms_Male );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Black" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Brown" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Grey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_White" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan3" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey2" );

            SetupBodyModel( content, GenderType.Male, BodyModelType.Male_TShirt_ShortSleeved,
                @"Models\Character\Body_Male_TShirt_ShortSleeved", HandsModelType.Arms_Male );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Black" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Brown" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Grey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_White" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Tartan3" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey" );
            AddTexture( content, @"Textures\Character\Body_Male_Shirt_Stripey2" );

            // Female bodies share one seventeen-texture set across shirt and T-shirt cuts, so a
            // ClothingVariation index means the same print on any of the three female tops.
            SetupBodyModel( content, GenderType.Female, BodyModelType.Female_Shirt,
                @"Models\Character\Body_Female_Shirt", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery2" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Pink" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Yellow" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Green" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_LongSleeved" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Flowery3" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Purple" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Striped" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Stripey2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_White" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Strawberry" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Turquoise" );

            SetupBodyModel( content, GenderType.Female, BodyModelType.Female_TShirt_LongSleeved,
                @"Models\Character\Body_Female_TShirt_LongSleeved", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery2" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Pink" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Yellow" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Green" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_LongSleeved" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Flowery3" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Purple" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Striped" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Stripey2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_White" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Strawberry" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Turquoise" );

            // Short-sleeved female top: same seventeen textures, with the female bare-arm model.
            SetupBodyModel( content, GenderType.Female, BodyModelType.Female_TShirt_ShortSleeved,
                @"Models\Character\Body_Female_TShirt_ShortSleeved", HandsModelType.Arms_Female );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Flowery2" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Pink" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Yellow" );
            AddTexture( content, @"Textures\Character\Body_Female_Shirt_Green" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_LongSleeved" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Blue" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Flowery3" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Purple" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Striped" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Stripey2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_White" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Tartan2" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Strawberry" );
            AddTexture( content, @"Textures\Character\Body_Female_TShirt_Turquoise" );

            // Reuses the six male suit textures, so suit variation indices line up between
            // genders.
            SetupBodyModel( content, GenderType.Female, BodyModelType.Female_Suit,
                @"Models\Character\Body_Female_Suit", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\MaleBodySuit" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Checked" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Black" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Brown" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_Red" );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_White" );

            // Registered under GenderType.Count, so it stays out of the random body pools.
            // HandsModelType.None gives it the hands entry that has no model.
            SetupBodyModel( content, GenderType.Count, BodyModelType.Male_Hazmat,
                @"Models\Character\Body_Male_Hazmat", HandsModelType.None );
            AddTexture( content, @"Textures\Character\Body_Male_Hazmat" );

            // Also registered under GenderType.Count, so random picks never choose it.
            SetupBodyModel( content, GenderType.Count, BodyModelType.Male_Suit_And_Tie,
                @"Models\Character\Body_Male_Suit_And_Tie", HandsModelType.Hands );
            AddTexture( content, @"Textures\Character\Body_Male_Suit_And_Tie" );

            // Each hair model gets six tone textures. GetHairTexture indexes them by the floor and
            // ceiling of HairTone, so slot k serves tone k.
            SetupHairModel( content, GenderType.Male, HairModelType.Male_Short,
                @"Models\Character\Hair_Male_Short" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Ponytail,
                @"Models\Character\Hair_Female_Ponytail" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Ponytail_Strands,
                @"Models\Character\Hair_Female_Ponytail_Strands" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Ponytail_Strands2,
                @"Models\Character\Hair_Female_Ponytail_Strands2" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );

            // No model and no textures, so this hair entry's texture and hat lists remain as
            // HairModel creates them.
            SetupHairModel( content, GenderType.Male, HairModelType.Male_Bald, null );

            // Hat-wearing hair also gets hat textures through AddHatTexture. GetRandomHatVariation
            // draws from these four, while hairs without hats get variation 0.
            SetupHairModel( content, GenderType.Male, HairModelType.Male_CowboyHat,
                @"Models\Character\Hair_Male_CowboyHat" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_White" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_Black" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_Brown" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Long,
                @"Models\Character\Hair_Female_Long" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );

            // The female cowboy hat has five hat textures, one more than the male version, so the
            // same HatVariation index can mean different hats across genders.
            SetupHairModel( content, GenderType.Female, HairModelType.Female_CowboyHat,
                @"Models\Character\Hair_Female_CowboyHat" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_White" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_Black" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_Brown" );
            AddHatTexture( content, @"Textures\Character\Hat_Cowboy_Pink" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Curls,
                @"Models\Character\Hair_Female_Curls" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_Blond_Highlights" );
            AddTexture( content, @"Textures\Character\Hair_Female_Curls_White" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_Bun,
                @"Models\Character\Hair_Female_Bun" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );

            // Registered under GenderType.Count, so it is reachable only through the skin tone
            // branch in GetRandomHairType. Tones 0 to 4 all load the same asset, and tone 5 loads
            // a separate one.
            SetupHairModel( content, GenderType.Count, HairModelType.Male_Afro,
                @"Models\Character\Hair_Male_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro_Old" );

            // Also reachable only through that skin tone branch, with the same six textures as the
            // afro.
            SetupHairModel( content, GenderType.Count, HairModelType.Male_African_Short,
                @"Models\Character\Hair_Male_African_Short" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro" );
            AddTexture( content, @"Textures\Character\Hair_Afro_Old" );

            SetupHairModel( content, GenderType.Male, HairModelType.Male_VeryShort,
                @"Models\Character\Hair_Male_Very_Short" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );

            // Adds five cap textures after the six hair tones.
            SetupHairModel( content, GenderType.Male, HairModelType.Male_BaseballCap,
                @"Models\Character\Hair_Male_BaseballCap" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Black" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Red" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Green" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Blue" );

            SetupHairModel( content, GenderType.Female, HairModelType.Female_BaseballCap,
                @"Models\Character\Hair_Female_BaseballCap" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Black" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Red" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Female_Ponytail_White" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Black" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Red" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Green" );
            AddHatTexture( content, @"Textures\Character\Hat_BaseballCap_Blue" );

            SetupHairModel( content, GenderType.Male, HairModelType.Male_Mullet,
                @"Models\Character\Hair_Male_Mullet" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );

            // Kept out of every random hair pool; its single hat texture goes to this entry's hat
            // list.
            SetupHairModel( content, GenderType.Count, HairModelType.Male_Hazmat,
                @"Models\Character\Hair_Male_Hazmat" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Black" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Brown" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Red" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_Blond_Highlight" );
            AddTexture( content, @"Textures\Character\Hair_Male_Short_White" );
            AddHatTexture( content, @"Textures\Character\Hat_Hazmat" );

            Eyes = content.Load<Model>( @"Models\Character\Eyes" );

            // Slot number equals eye tone. GetRandomEyeTone confines darker skin to the upper
            // slots: skin tone 6.5 or above gives tones 12.5 to 14, so the blend mixes slots 12 to
            // 14.
            EyeTextures[0] = content.Load<Texture2D>(@"Textures\Character\Eye_Blue");
            EyeTextures[1] = content.Load<Texture2D>(@"Textures\Character\Eye_MarineBlue");
            EyeTextures[2] = content.Load<Texture2D>(@"Textures\Character\Eye_BlueRusty");
            EyeTextures[3] = content.Load<Texture2D>(@"Textures\Character\Eye_BlueGreenOrange");
            EyeTextures[4] = content.Load<Texture2D>(@"Textures\Character\Eye");
            EyeTextures[5] = content.Load<Texture2D>(@"Textures\Character\Eye_LightBlue");
            EyeTextures[6] = content.Load<Texture2D>(@"Textures\Character\Eye_LightBlueOrange");
            EyeTextures[7] = content.Load<Texture2D>(@"Textures\Character\Eye_Grey");
            EyeTextures[8] = content.Load<Texture2D>(@"Textures\Character\Eye_GreyBrown");
            EyeTextures[9] = content.Load<Texture2D>(@"Textures\Character\Eye_Green");
            EyeTextures[10] = content.Load<Texture2D>(@"Textures\Character\Eye_DarkGreen");
            EyeTextures[11] = content.Load<Texture2D>(@"Textures\Character\Eye_GreenBrown");
            EyeTextures[12] = content.Load<Texture2D>(@"Textures\Character\Eye_Orange");
            EyeTextures[13] = content.Load<Texture2D>(@"Textures\Character\Eye_Brown");
            EyeTextures[14] = content.Load<Texture2D>(@"Textures\Character\Eye_DarkBrown");
            EyeTextures[15] = content.Load<Texture2D>(@"Textures\Character\Eye_VeryDarkBrown");

            // For each zombie-and-gender block, slot k is the skin tone k variant, matching the
            // hands texture order. GetFaceTexture indexes the last dimension modulo 8.
            FaceTextures[0, 0, 0] = content.Load<Texture2D>(@"Textures\Character\Face");
            FaceTextures[0, 0, 1] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Caucasian_Freckles");
            FaceTextures[0, 0, 2] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Caucasian_Tanned");
            FaceTextures[0, 0, 3] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Caucasian_Pale");
            FaceTextures[0, 0, 4] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Chinese");
            FaceTextures[0, 0, 5] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Hispanic");
            FaceTextures[0, 0, 6] = content.Load<Texture2D>(@"Textures\Character\Face_Male_Indian");
            FaceTextures[0, 0, 7] = content.Load<Texture2D>(@"Textures\Character\Face_Male_African");

            FaceTextures[0, 1, 0] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Caucasian");
            FaceTextures[0, 1, 1] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Caucasian_Freckles");
            FaceTextures[0, 1, 2] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Caucasian_Tanned");
            FaceTextures[0, 1, 3] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Caucasian_Pale");
            FaceTextures[0, 1, 4] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Chinese");
            FaceTextures[0, 1, 5] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Hispanic");
            FaceTextures[0, 1, 6] = content.Load<Texture2D>(@"Textures\Character\Face_Female_Indian");
            FaceTextures[0, 1, 7] = content.Load<Texture2D>(@"Textures\Character\Face_Female_African");

            FaceTextures[1, 0, 0] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Caucasian");
            FaceTextures[1, 0, 1] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Caucasian_Freckles");
            FaceTextures[1, 0, 2] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Caucasian_Tanned");
            FaceTextures[1, 0, 3] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Caucasian_Pale");
            FaceTextures[1, 0, 4] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Chinese");
            FaceTextures[1, 0, 5] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Hispanic");
            FaceTextures[1, 0, 6] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_Indian");
            FaceTextures[1, 0, 7] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Male_African");

            FaceTextures[1, 1, 0] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Caucasian");
            FaceTextures[1, 1, 1] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Caucasian_Freckle");
            FaceTextures[1, 1, 2] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Caucasian_Tanned");
            FaceTextures[1, 1, 3] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Caucasian_Pale");
            FaceTextures[1, 1, 4] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Chinese");
            FaceTextures[1, 1, 5] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Hispanic");
            FaceTextures[1, 1, 6] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_Indian");
            FaceTextures[1, 1, 7] = content.Load<Texture2D>(@"Textures\Character\Face_Zombie_Female_African");

            // Eyebrows are registered as facial hair types, so a random male pick chooses
            // uniformly among all nine male entries, eyebrows included. The female pool has one
            // entry, so females always get Female_Eyebrows.
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Eyebrows,
                @"Textures\Character\Eyebrows_Male" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Beard,
                @"Textures\Character\FacialHair_Male_Beard" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Beard_NoMoustache,
                @"Textures\Character\FacialHair_Male_Beard_NoMoustache" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Goattee,
                @"Textures\Character\FacialHair_Male_Goattee" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Goattee2,
                @"Textures\Character\FacialHair_Male_Goattee2" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Goattee3,
                @"Textures\Character\FacialHair_Male_Goattee3" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Goattee4,
                @"Textures\Character\FacialHair_Male_Goattee4" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Goattee5,
                @"Textures\Character\FacialHair_Male_Goattee5" );
            SetupFacialHairType( content, GenderType.Male, FacialHairType.Male_Moustache,
                @"Textures\Character\FacialHair_Male_Moustache" );

            SetupFacialHairType( content, GenderType.Female, FacialHairType.Female_Eyebrows,
                @"Textures\Character\Eyebrows_Female" );

            WrinkleTexture = content.Load<Texture2D>(@"Textures\Character\Face_Wrinkles");

            // The loop length sets how many numbered assets load, starting at suffix 1.
            for (int i = 0; i < BloodDecalTexture.Length; i++)
            {
                BloodDecalTexture[i] = content.Load<Texture2D>(@"Textures\Decals\BloodDecal" + (i + 1));
            }

            for (int i = 0; i < BandageDecalTexture.Length; i++)
            {
                BandageDecalTexture[i] = content.Load<Texture2D>(@"Textures\Decals\BandageDecal" + (i + 1));
            }

            ZombieEyeTextures[0] = content.Load<Texture2D>(@"Textures\Character\Invisible" );
            ZombieEyeTextures[1] = content.Load<Texture2D>(@"Textures\Character\ZombieEye_Green");
            ZombieEyeTextures[3] = content.Load<Texture2D>(@"Textures\Character\ZombieEye_Red" );
            ZombieEyeTextures[2] = content.Load<Texture2D>(@"Textures\Character\ZombieEye_Blue");
            ZombieEyeTextures[4] = content.Load<Texture2D>(@"Textures\Character\ZombieEye_Black");

            // The marker is created at the start of the head and morph work and disposed when this
            // block exits, labelling the whole face build.
            using (StopWatchMarker faceMorphSpeed = new StopWatchMarker("Process Face Morphs"))
            {
                Head = content.Load<Model>(@"Models\Character\Head");

                // Thirty-two morph targets. The list position doubles as the FaceMorphType value
                // and as the index into FaceMorphChannelForType and FaceMorphVertexBuffer, so
                // inserting or reordering one entry shifts every later morph.
                Model[] faceMorphBlock = new Model[]
                {
                    content.Load<Model>(@"Models\Character\Head_Female"),
                    content.Load<Model>(@"Models\Character\Head_Male"),
                    content.Load<Model>(@"Models\Character\Head_Fat"),
                    content.Load<Model>(@"Models\Character\Head_Thin"),

                    content.Load<Model>(@"Models\Character\Head_Nose_African"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Big"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Indian"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Pointy"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Roman"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Roman_Big"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Small"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Snub"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Thin"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Thin_Pointy"),
                    content.Load<Model>(@"Models\Character\Head_Nose_Wide_Flat"),

                    content.Load<Model>(@"Models\Character\Head_Eyes_Chinese"),
                    content.Load<Model>(@"Models\Character\Head_Eyes_WideSeparation"),
                    content.Load<Model>(@"Models\Character\Head_Eyes_NarrowSeparation"),

                    content.Load<Model>(@"Models\Character\Head_Flat"),

                    content.Load<Model>(@"Models\Character\Head_Mouth_Smile"),
                    content.Load<Model>(@"Models\Character\Head_Mouth_Sneer"),
                    content.Load<Model>(@"Models\Character\Head_Mouth_Sad"),
                    content.Load<Model>(@"Models\Character\Head_Mouth_Exhausted"),
                    content.Load<Model>(@"Models\Character\Head_Mouth_Snarl"),

                    content.Load<Model>(@"Models\Character\Head_Eyebrows_Surprised"),
                    content.Load<Model>(@"Models\Character\Head_Eyebrows_Angry"),
                    content.Load<Model>(@"Models\Character\Head_Eyebrows_Sad"),
                    content.Load<Model>(@"Models\Character\Head_Eyebrows_Wide"),
                    content.Load<Model>(@"Models\Character\Head_Eyebrows_Snarl"),

                    content.Load<Model>(@"Models\Character\Head_MouthOpen"),
                    content.Load<Model>(@"Models\Character\Head_MouthOpenPursed"),
                    content.Load<Model>(@"Models\Character\Head_Blink"),
                };

                HeadMesh = Head.Meshes[0];

                // A throwaway value; CombineMeshParts replaces it because want_indices is true on
                // this call.
                short[] indices = new short[0];

                // Create an array of our model and morphed models with indicies in the
                // same places as the vertices we want (duplicates removed)
                var vertices = CombineMeshParts( HeadMesh, ref indices, true );

                int vertexCount = vertices.Length;

                // Copies field by field into the format without a binormal, which drops the
                // binormal the combined array carries.
                VertexPositionIndicesWeightNormalTextureTangent[] source = new VertexPositionIndicesWeightNormalTextureTangent[vertexCount];

                for (int i = 0; i < vertexCount; i++)
                {
                    source[i].Position = vertices[i].Position;
                    source[i].BlendIndices = vertices[i].BlendIndices;
                    source[i].BlendWeight = vertices[i].BlendWeight;
                    source[i].Normal = vertices[i].Normal;
                    source[i].TextureCoordinate = vertices[i].TextureCoordinate;
                    source[i].Tangent = vertices[i].Tangent;
                }

                FaceBaseVertexBuffer = new VertexBuffer( graphicsDevice,
                    typeof( VertexPositionIndicesWeightNormalTextureTangent ), source.Length, BufferUsage.WriteOnly );

                FaceBaseVertexBuffer.SetData<VertexPositionIndicesWeightNormalTextureTangent>( source );

                // Indices are 16-bit shorts, so the combined head must keep its vertex indices
                // within the range a short can hold.
                FaceIndexBuffer = new IndexBuffer( graphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly );

                FaceIndexBuffer.SetData<short>( indices );

                // One scratch array serves all 32 morphs; every slot is rewritten on each pass
                // before SetData, so nothing from the previous morph survives.
                Vector3[] deltas = new Vector3[vertexCount];

                for (int i = 0; i < faceMorphBlock.Length; i++)
                {
                    Model faceMorph = faceMorphBlock[i];
                    ModelMesh faceMorphMesh = faceMorph.Meshes[0];

                    // want_indices is false, so the head's indices are left untouched; only the
                    // compacted morph vertices are needed.
                    var faceMorphVertices = CombineMeshParts( faceMorphMesh, ref indices, false );

                    for (int j = 0; j < vertexCount; j++)
                    {
                        // A morph mesh with fewer vertices than the head contributes no movement
                        // for the head's trailing vertices.
                        if (j >= faceMorphVertices.Length)
                        {
                            deltas[j] = Vector3.Zero;
                            continue;
                        }

                        Vector3 position = faceMorphVertices[j].Position;

                        // If the vertex at the same index has a different UV, the loop searches
                        // the whole morph for the first vertex with a matching UV. For example, if
                        // morph vertex 10 has UV (0.3,0.4) but head vertex 10 has (0.2,0.4), the
                        // loop takes the position of the first morph vertex at (0.2,0.4). With no
                        // match, the position at index j stands.
                        if (faceMorphVertices[j].TextureCoordinate !=
                            vertices[j].TextureCoordinate)
                        {
                            for (int k = 0; k < faceMorphVertices.Length; k++)
                            {
                                if (faceMorphVertices[k].TextureCoordinate ==
                                    vertices[j].TextureCoordinate)
                                {
                                    position = faceMorphVertices[k].Position;
                                    break;
                                }
                            }
                        }

                        deltas[j] = position - vertices[j].Position;

                        // Sometimes the model has anomalous vertices that aren't where
                        // they should be which causes the face to completely explode
                        // when being morphed.
                        float maximumDistance = 0.05f;

                        // Per-type delta limits. Types not listed keep the 0.05 default set just
                        // above, and the Female and NoseBig cases repeat that value.
                        switch ((FaceMorphType)i)
                        {
                            case FaceMorphType.Female:
                                maximumDistance = 0.05f;
                                break;
                            case FaceMorphType.NoseSmall:
                                maximumDistance = 0.025f;
                                break;
                            case FaceMorphType.NoseAfrican:
                                maximumDistance = 0.025f;
                                break;
                            case FaceMorphType.NoseIndian:
                                maximumDistance = 0.01f;
                                break;
                            case FaceMorphType.NoseBig:
                                maximumDistance = 0.05f;
                                break;
                        }

                        // Squared lengths avoid a square root. For NoseIndian, a delta of (0.008,
                        // 0.006, 0) has squared length 0.0001, equal to 0.01 squared, so it is
                        // kept; anything longer is zeroed.
                        if (deltas[j].LengthSquared() > maximumDistance * maximumDistance)
                        {
                            deltas[j] = Vector3.Zero;
                        }
                    }

                    FaceMorphChannel channel = FaceMorphChannelForType[i];
                    // Each morph buffer exposes a single Vector3 as a texture coordinate whose
                    // usage index is the channel value plus one; channel 0 maps to usage index 1.
                    // Morph types in the same channel get identical declarations, so they occupy
                    // the same vertex input.
                    var declaration = new VertexDeclaration( new VertexElement[] { new VertexElement( 0,
                        VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, (int)channel + 1 ) } );
                    FaceMorphVertexBuffer[i] = new VertexBuffer( graphicsDevice, declaration,
                        vertexCount, BufferUsage.WriteOnly );

                    FaceMorphVertexBuffer[i].SetData<Vector3>( deltas );
                }
            }
        }

        /// <summary>
        /// A null path registers a hands entry with no model. The entry becomes LastModel either
        /// way, so textures added next attach to it.
        /// </summary>
        private void SetupHandsModel( ContentManager content, HandsModelType type, string path )
        {
            HandsModel m = new HandsModel();

            if (path != null)
            {
                m.Model = content.Load<Model>(path);
            }

            HandsModels[(int)type] = m;
            LastModel = m;
        }

        /// <summary>
        /// The hands object is copied into the body now, from whatever HandsModels holds for that
        /// type at this moment. If that hands type has not been set up yet, the slot is still the
        /// array default of null.
        /// </summary>
        private void SetupBodyModel( ContentManager content, GenderType gender,
            BodyModelType type, string path, HandsModelType hands )
        {
            BodyModel m = new BodyModel();
            m.Model = content.Load<Model>(path);
            m.Hands = HandsModels[(int)hands];
            BodyModels[(int)type] = m;
            LastModel = m;

            // GenderType.Count marks a type that is loaded but excluded from random selection.
            if (gender < GenderType.Count)
            {
                BodyTypeByGender[(int)gender].Add( type );
            }
        }

        /// <summary>
        /// Works like SetupHandsModel: a null path leaves the entry without a model. The same
        /// GenderType.Count check decides whether the hair joins a random pool.
        /// </summary>
        private void SetupHairModel( ContentManager content, GenderType gender,
            HairModelType type, string path )
        {
            HairModel m = new HairModel();

            if (path != null)
            {
                m.Model = content.Load<Model>(path);
            }

            HairModels[(int)type] = m;
            LastModel = m;

            if (gender < GenderType.Count)
            {
                HairTypeByGender[(int)gender].Add( type );
            }
        }

        /// <summary>
        /// Stores the texture directly rather than through LastModel, so it does not change which
        /// model later Add calls target. There is no Count check, so gender must be a real gender
        /// here.
        /// </summary>
        private void SetupFacialHairType( ContentManager content, GenderType gender,
            FacialHairType type, string path )
        {
            FacialHairTextures[(int)type] = content.Load<Texture2D>( path );
            FacialHairTypeByGender[(int)gender].Add( type );
        }

        /// <summary>
        /// Appends to whichever model was registered last; called before any Setup* it would find
        /// LastModel null.
        /// </summary>
        private void AddTexture( ContentManager content, string path )
        {
            LastModel.Textures.Add( content.Load<Texture2D>( path ) );
        }

        /// <summary>
        /// Applies only when the last registered model is a hands model. After a body or hair setup
        /// the call loads nothing and changes nothing.
        /// </summary>
        private void AddZombieTexture( ContentManager content, string path )
        {
            {
                HandsModel m = LastModel as HandsModel;

                if (m != null)
                {
                    m.ZombieTextures.Add(content.Load<Texture2D>(path));
                }
            }
        }

        /// <summary>
        /// Applies only when the last registered model is a hair model; otherwise the call does
        /// nothing.
        /// </summary>
        private void AddHatTexture( ContentManager content, string path )
        {
            {
                HairModel m = LastModel as HairModel;

                if (m != null)
                {
                    m.HatTextures.Add(content.Load<Texture2D>(path));
                }
            }
        }

        /// <summary>
        /// Returns the lowest morph type index whose channel matches. For example, the Gender
        /// channel returns index 0 and the Fatness channel index 2. A channel absent from the table
        /// falls back to Blink.
        /// </summary>
        private FaceMorphType GetFirstFaceMorphTypeForChannel( FaceMorphChannel channel )
        {
            for (int i = 0; i < FaceMorphChannelForType.Length; i++)
            {
                if (FaceMorphChannelForType[i] == channel)
                {
                    return (FaceMorphType)i;
                }
            }

            return FaceMorphType.Blink;
        }

        /// <summary>
        /// Both this and GetBodyTexture index BodyModels with the appearance's body type, so that
        /// type must be one registered in the constructor.
        /// </summary>
        public Model GetBodyModel( CharacterAppearance appearance )
        {
            BodyModel bodyModel = BodyModels[(int)appearance.BodyType];
            return bodyModel.Model;
        }

        /// <summary>
        /// Bounds handling for ClothingVariation belongs to BodyModel.GetTexture, not to this
        /// method.
        /// </summary>
        public Texture2D GetBodyTexture( CharacterAppearance appearance )
        {
            BodyModel bodyModel = BodyModels[(int)appearance.BodyType];
            return bodyModel.GetTexture( appearance.ClothingVariation );
        }

        /// <summary>
        /// Hands come from the body type, not from any field of the appearance, so changing the
        /// body can switch between hands and bare arms.
        /// </summary>
        public Model GetHandsModel( CharacterAppearance appearance )
        {
            HandsModel handsModel = BodyModels[(int)appearance.BodyType].Hands;
            return handsModel.Model;
        }

        /// <summary>
        /// SkinTone 2.3 gives texture0 from slot 2, texture1 from slot 3 and blend 0.3. A whole
        /// tone like 4.0 returns slot 4 twice with blend 0. The zombie flag only chooses which list
        /// the same two slots come from.
        /// </summary>
        public void GetHandsTexture( CharacterAppearance appearance, out Texture2D texture0,
            out Texture2D texture1, out float blend, bool zombie )
        {
            HandsModel handsModel = BodyModels[(int)appearance.BodyType].Hands;

            if (zombie)
            {
                texture0 = handsModel.GetZombieTexture((int)Math.Floor(appearance.SkinTone));
                texture1 = handsModel.GetZombieTexture((int)Math.Ceiling(appearance.SkinTone));
            }
            else
            {
                texture0 = handsModel.GetTexture((int)Math.Floor(appearance.SkinTone));
                texture1 = handsModel.GetTexture((int)Math.Ceiling(appearance.SkinTone));
            }

            blend = appearance.SkinTone - (float)Math.Floor(appearance.SkinTone);
        }

        public Model GetHairModel( CharacterAppearance appearance )
        {
            HairModel hairModel = HairModels[(int)appearance.HairType];
            return hairModel.Model;
        }

        /// <summary>
        /// Works like the hands lookup, but reads HairTone. The hat texture comes from the separate
        /// HatVariation index.
        /// </summary>
        public void GetHairTexture( CharacterAppearance appearance, out Texture2D texture0,
            out Texture2D texture1, out float blend, out Texture2D hatTexture )
        {
            HairModel hairModel = HairModels[(int)appearance.HairType];
            texture0 = hairModel.GetTexture((int)Math.Floor(appearance.HairTone));
            texture1 = hairModel.GetTexture((int)Math.Ceiling(appearance.HairTone));
            blend = appearance.HairTone - (float)Math.Floor(appearance.HairTone);
            hatTexture = hairModel.GetHatTexture( appearance.HatVariation );
        }

        /// <summary>
        /// Tone 5.4 reads entry 5 and entry 6 % 6 = 0, then returns 0.6 of entry 5 plus 0.4 of
        /// entry 0. The modulo lets the top tones from GetRandomHairTone, up to 6, wrap to the
        /// start of the table.
        /// </summary>
        public Vector4 GetHairColour( float hairTone )
        {
            Vector4 c0 = HairColour[(int)Math.Floor(hairTone) % HairColour.Length];
            Vector4 c1 = HairColour[(int)Math.Ceiling(hairTone) % HairColour.Length];
            float blend = hairTone - (float)Math.Floor(hairTone);
            return (1.0f - blend) * c0 + blend * c1;
        }

        /// <summary>
        /// EyeTone 12.5 blends slots 12 and 13 equally. The modulo wraps tone 16 back to slot 0.
        /// </summary>
        public void GetEyeTexture( CharacterAppearance appearance, out Texture2D texture0,
            out Texture2D texture1, out float blend )
        {
            texture0 = EyeTextures[(int)Math.Floor(appearance.EyeTone) % 16];
            texture1 = EyeTextures[(int)Math.Ceiling(appearance.EyeTone) % 16];
            blend = appearance.EyeTone - (float)Math.Floor(appearance.EyeTone);
        }

        /// <summary>
        /// Same floor, ceiling and blend scheme as the hands, but the modulo 8 keeps the skin index
        /// inside the face table's last dimension.
        /// </summary>
        public void GetFaceTexture( CharacterAppearance appearance, out Texture2D texture0,
            out Texture2D texture1, out float blend, bool zombie )
        {
            int zombieIndex = zombie ? 1 : 0;
            texture0 = FaceTextures[zombieIndex, (int)appearance.Gender, (int)Math.Floor(appearance.SkinTone) % 8];
            texture1 = FaceTextures[zombieIndex, (int)appearance.Gender, (int)Math.Ceiling(appearance.SkinTone) % 8];
            blend = appearance.SkinTone - (float)Math.Floor(appearance.SkinTone);
        }

        /// <summary>
        /// Sums twelve uniform draws and subtracts 6, giving an approximately normal value with
        /// mean 0 and variance 1. Dividing by 6 narrows it to a standard deviation of about 0.17,
        /// and the result never leaves -1 to 1.
        /// </summary>
        private float GetNormallyDistributedRand()
        {
            double sum = -6.0;

            for (int i = 0; i < 12; i++)
            {
                sum += Rand.NextDouble();
            }

            sum /= 6.0;

            return (float)sum;
        }

        /// <summary>
        /// Uniform over every value below GenderType.Count.
        /// </summary>
        public GenderType GetRandomGender()
        {
            return (GenderType) Rand.Next( (int)GenderType.Count );
        }

        /// <summary>
        /// Uniform in [0, 7), so the highest skin texture slot, 7, appears only as the ceiling side
        /// of a blend.
        /// </summary>
        public float GetRandomSkinTone()
        {
            return (float)Rand.NextDouble() * 7.0f;
        }

        /// <summary>
        /// Default range [0, 13). Skin tone 3.5 or above narrows it to [10.5, 13.5), and 6.5 or
        /// above to [12.5, 14). The checks run from the darkest band down, so the first band that
        /// matches wins.
        /// </summary>
        public float GetRandomEyeTone( float skinTone )
        {
            float minTone = 0;
            float maxTone = 13;

            if (skinTone >= 6.5f)
            {
                minTone = 12.5f;
                maxTone = 14.0f;
            }
            else if (skinTone >= 3.5f)
            {
                minTone = 10.5f;
                maxTone = 13.5f;
            }

            return minTone + (float)Rand.NextDouble() * (maxTone - minTone);
        }

        /// <summary>
        /// Returns tones in [4, 6] for wrinkled characters and exactly 0 for unwrinkled dark skin.
        /// Other skin tones get a range that depends on skin band.
        /// </summary>
        public float GetRandomHairTone( GenderType gender, float skinTone, float wrinkles )
        {
            float minTone = 0;
            float maxTone = 4;

            bool dark = skinTone >= 3.5f;

            // The wrinkle level at which hair changes. Dark males change at 0.5, light males and
            // dark females at 0.25, and light females at 0.05.
            float wrinkledThreshold = gender == GenderType.Male ?
                (dark ? 0.5f : 0.25f) :
                (dark ? 0.25f : 0.05f);

            if(wrinkles > wrinkledThreshold )
            {
                // Rescales wrinkles above the threshold into 0 to 1. A light male with wrinkles
                // 0.625 and threshold 0.25 gets 0.375 / 0.75 = 0.5, so the result is usually 5.5,
                // and 4.5 on the 30% branch.
                float wrinkledness = Math.Max(0, (wrinkles - wrinkledThreshold) / (1 - wrinkledThreshold));

                if( !dark && Rand.Next(100) < 30 )
                {
                    return 5 - (1.0f - wrinkledness);
                }

                return 5 + (1.0f - wrinkledness);
            }

            if( dark )
            {
                return 0.0f;
            }

            // For skin tones 1.5 to 2.5, draws from [0, 2.5) and lifts draws in [1.25, 2.5) by
            // 1.5. The result falls in [0, 1.25) or [2.75, 4), so tones 1.25 to 2.75 never occur.
            if( skinTone >= 1.5f && skinTone <= 2.5f )
            {
                maxTone -= 1.5f;
                float t = minTone + (float)Rand.NextDouble() * (maxTone - minTone);

                if (t >= 1.25f && t <= 2.75f)
                {
                    t += 1.5f;
                }

                return t;
            }

            return minTone + (float)Rand.NextDouble() * (maxTone - minTone);
        }

        /// <summary>
        /// Random.Next(0) returns 0, so a body with no textures yields variation 0.
        /// </summary>
        public int GetRandomClothingVariation( BodyModelType body )
        {
            return Rand.Next( BodyModels[(int)body].Textures.Count );
        }

        /// <summary>
        /// Hair without hat textures has an empty list, so this returns 0.
        /// </summary>
        public int GetRandomHatVariation( HairModelType hair )
        {
            return Rand.Next( HairModels[(int)hair].HatTextures.Count );
        }

        /// <summary>
        /// Wrinkled females get curls or a bun; the 0.25 threshold is passed 25% of the time by
        /// PickRandom's female wrinkle draw. The darkest male skin band uses its own table;
        /// everyone else draws uniformly from their gender's pool.
        /// </summary>
        public HairModelType GetRandomHairType( GenderType gender, float skinTone, float wrinkles )
        {
            if( gender == GenderType.Female && wrinkles > 0.25f )
            {
                if (Rand.Next(100) >= 50)
                    return HairModelType.Female_Curls;
                else
                    return HairModelType.Female_Bun;
            }
            // From PickRandom, skin tone is below 7, so only the lower bound matters. Wrinkles
            // above 0.5 shrink the draw to three cases and rule out the afro; PickRandom's male
            // wrinkle draw passes 0.5 25% of the time.
            if( gender == GenderType.Male && skinTone >= 6.5f && skinTone <= 7.5f )
            {
                switch( Rand.Next( wrinkles <= 0.5f ? 4 : 3 ) )
                {
                    case 0:
                        return HairModelType.Male_Bald;
                    case 1:
                        return HairModelType.Male_CowboyHat;
                    case 2:
                        return HairModelType.Male_African_Short;
                    case 3:
                        return HairModelType.Male_Afro;
                }
            }

            // The gender indexes a pool list, so it must be below GenderType.Count.
            return HairTypeByGender[(int)gender][Rand.Next( HairTypeByGender[(int)gender].Count )];
        }

        /// <summary>
        /// Uniform over the four types in each gender's pool.
        /// </summary>
        public BodyModelType GetRandomBodyType( GenderType gender )
        {
            return BodyTypeByGender[(int)gender][Rand.Next( BodyTypeByGender[(int)gender].Count )];
        }

        /// <summary>
        /// Males pick uniformly among nine types, eyebrows included; females always get their
        /// single eyebrow type.
        /// </summary>
        public FacialHairType GetRandomFacialHairType( GenderType gender )
        {
            return FacialHairTypeByGender[(int)gender][Rand.Next( FacialHairTypeByGender[(int)gender].Count )];
        }

        public CharacterAppearance PickRandom()
        {
            return PickRandom( GetRandomGender() );
        }

        /// <summary>
        /// Skin tone and wrinkles are drawn first because the hair type, eye tone and hair tone all
        /// depend on them. Body and hair types are drawn before the clothing and hat variations
        /// that index into them.
        /// </summary>
        public CharacterAppearance PickRandom( GenderType gender )
        {
            CharacterAppearance appearance = new CharacterAppearance();

            appearance.SkinTone = GetRandomSkinTone();
            appearance.Gender = gender;
            // Females centre on 0.915 and everyone else on 1.0, spread by at most ±0.075 with a
            // standard deviation of about 0.0125.
            appearance.Scale = (gender == GenderType.Female ? 0.915f : 1.0f) +
                GetNormallyDistributedRand() * 0.075f;

            float wrinkleBias = gender == GenderType.Female ? 2.0f : 1.0f;
            // Female draws span [-2, 1) and male draws [-1, 1) before clamping to [0, 1]. So two
            // thirds of females and half of males get no wrinkles, and a quarter of each exceed
            // their hair-type thresholds.
            appearance.Wrinkles = MathHelper.Clamp( (float)Rand.NextDouble() * (wrinkleBias + 1.0f) - wrinkleBias, 0, 1 );

            appearance.BodyType = GetRandomBodyType( gender );
            appearance.HairType = GetRandomHairType( gender, appearance.SkinTone, appearance.Wrinkles );
            appearance.FacialHairType = GetRandomFacialHairType( gender );
            appearance.EyeTone = GetRandomEyeTone( appearance.SkinTone );
            appearance.HairTone = GetRandomHairTone( gender, appearance.SkinTone, appearance.Wrinkles );
            appearance.ClothingVariation = GetRandomClothingVariation( appearance.BodyType );
            appearance.HatVariation = GetRandomHatVariation( appearance.HairType );

            // Slots 0 to 4 of FaceMorphs follow the order in which Gender, Fatness, NoseShape,
            // EyesShape and Flatness first appear in FaceMorphChannelForType.
            if (gender == GenderType.Female)
            {
                float t = (float)Rand.NextDouble();
                // The weight lies in (0.5, 1] and leans high: t = 0.5 gives 0.5 + 0.5 × 0.75 =
                // 0.875.
                appearance.FaceMorphs[0] = new FaceMorph( FaceMorphType.Female,
                    0.5f + 0.5f * (1.0f - t * t) );
            }
            else
            {
                // Three quarters of males get a uniform Male weight; the rest get a Female weight
                // below 0.5.
                if (Rand.Next(100) < 75)
                {
                    appearance.FaceMorphs[0] = new FaceMorph(FaceMorphType.Male,
                        (float)Rand.NextDouble());
                }
                else
                {
                    appearance.FaceMorphs[0] = new FaceMorph(FaceMorphType.Female,
                        (float)Rand.NextDouble() * 0.5f);
                }
            }

            // Next(2, 4) returns 2 or 3, the two Fatness entries in FaceMorphChannelForType, with
            // a uniform weight.
            appearance.FaceMorphs[1] = new FaceMorph( (FaceMorphType)Rand.Next( 2, 4 ),
                (float)Rand.NextDouble() );

            appearance.FaceMorphs[4] = new FaceMorph( FaceMorphType.Flat,
                (float)Rand.NextDouble() );

            // Skin tones 3.5 to 4.5 get the Chinese eye morph at a uniform weight. Otherwise
            // females narrow and males widen eye spacing with a weight of t² × 0.5, which stays
            // below 0.5 and leans low.
            if (appearance.SkinTone >= 3.5f && appearance.SkinTone <= 4.5f)
            {
                appearance.FaceMorphs[3] = new FaceMorph( FaceMorphType.EyesChinese,
                    (float)Rand.NextDouble() );
            }
            else if (gender == GenderType.Female)
            {
                float t = (float)Rand.NextDouble();
                appearance.FaceMorphs[3] = new FaceMorph( FaceMorphType.EyesNarrowSeparation,
                    t * t * 0.5f );
            }
            else
            {
                float t = (float)Rand.NextDouble();
                appearance.FaceMorphs[3] = new FaceMorph(FaceMorphType.EyesWideSeparation,
                    t * t * 0.5f);
            }

            // Next(4, 15) covers indices 4 to 14, the eleven NoseShape entries. The weight 1 − t²
            // lies in (0, 1] and leans high: t = 0.5 gives 0.75.
            float t2 = (float)Rand.NextDouble();
            appearance.FaceMorphs[2] = new FaceMorph( (FaceMorphType)Rand.Next( 4, 15 ),
                1.0f - t2 * t2 );

            return appearance;
        }

        /// <remarks>
        /// Since there are multiple mesh parts we need to combine them into one model
        /// where the indices are all correct.
        /// </remarks>
        private static VertexPositionIndicesWeightNormalTextureTangentBinormal[] CombineMeshParts(
            ModelMesh mesh, ref short[] combinedIndices, bool want_indices )
        {
            // First pass only totals sizes; each triangle contributes three indices.
            int combinedVertexCount = 0;
            int combinedIndexCount = 0;

            // Begin by computing the combined array sizes.
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                combinedVertexCount += part.NumVertices;
                combinedIndexCount += part.PrimitiveCount * 3;
            }

            // Allocate temporary arrays to hold all the data.
            VertexPositionIndicesWeightNormalTextureTangentBinormal[] combinedVertices =
                new VertexPositionIndicesWeightNormalTextureTangentBinormal[combinedVertexCount];

            // Fills the whole combined array from the start of the first part's vertex buffer, so
            // the parts' vertices must sit back to back in that one buffer.
            mesh.MeshParts[0].VertexBuffer.GetData(combinedVertices);

            // Index work runs only when asked; otherwise combinedIndices keeps the caller's array.
            if(want_indices)
            {
                combinedIndices = new short[combinedIndexCount];

                mesh.MeshParts[0].IndexBuffer.GetData(combinedIndices);

                // Read the indices from each mesh part, adjusting them to reflect the
                // cumulative vertex count so far.
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Shifts each part's index range by that part's vertex offset. For a part with
                    // StartIndex 300, PrimitiveCount 50 and VertexOffset 120, indices 300 to 449
                    // each gain 120.
                    int start = part.StartIndex;
                    int count = part.PrimitiveCount * 3;

                    for (int i = start; i < start + count; i++)
                    {
                        combinedIndices[i] += (short)part.VertexOffset;
                    }
                }
            }

            // Models downloaded from the XNA Creators Club assign different position
            // vertices for the same texture coordinates. This will compact them down
            // to one position vertex instead to make them the same size as the
            // original model.
            for (int i = 0; i < combinedVertices.Length; i++)
            {
                // Each vertex ends up with the position of the last later vertex that shares its
                // UV. Three vertices at indices 0, 1 and 2 with one UV and positions A, B and C
                // all end as C: vertex 0 becomes B, then C. Both head and morph meshes pass
                // through this step, which keeps their UV-based matching consistent. The check is
                // quadratic in the vertex count.
                for (int j = i + 1; j < combinedVertices.Length; j++)
                {
                    if (combinedVertices[i].TextureCoordinate ==
                        combinedVertices[j].TextureCoordinate &&
                        combinedVertices[i].Position !=
                        combinedVertices[j].Position)
                    {
                        combinedVertices[i].Position = combinedVertices[j].Position;
                    }
                }
            }

            // The array keeps every vertex and shares its UV-matched positions, so vertex counts
            // still line up with the head index buffer.
            return combinedVertices;
        }
    }
}
