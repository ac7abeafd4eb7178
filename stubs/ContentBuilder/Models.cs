// Stands in for the XNA content pipeline and the missing art: every model is a few boxes, one mesh
// per name the code looks up, with the vertex layout the code reads back and a BasicEffect whose
// texture is a one-colour texture beside the model. The animation rig's Tag is a
// CoreLib.SkinningData with a 58-bone human skeleton and every clip the code plays, each a single
// frame of the bind pose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
	public static class Models
	{
		private enum Layout
		{
			/// <summary>VertexPositionNormalTexture, 32 bytes.</summary>
			Basic,
			/// <summary>Position, Normal, TextureCoordinate, Tangent, Binormal: 56 bytes (bump-mapped BasicModelWrapper models).</summary>
			Bump,
			/// <summary>Position, BlendIndices (Vector4), BlendWeight (Vector4), Normal, TextureCoordinate, Tangent, Binormal: 88 bytes.</summary>
			Skinned,
		}

		/// <summary>Models drawn bump-mapped (new BasicModelWrapper(..., true)) and the model name their normal maps use.</summary>
		private static readonly Dictionary<string, string> BumpMapped = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ @"Models\Vegetation\BarrelCactus", @"Models\Vegetation\BarrelCactus" },
			{ @"Models\Vegetation\PearCactus", @"Models\Vegetation\PearCactus" },
			{ @"Models\Vegetation\SaguaroCactus", @"Models\Vegetation\SaguaroCactus" },
			{ @"Models\Building\Barn", @"Models\Building\Barn" },
			{ @"Models\Building\Barn_HalfBuilt", @"Models\Building\Barn" },
			{ @"Models\Building\GasStation", @"Models\Building\GasStation" },
			{ @"Models\Building\WatchTower", @"Models\Building\WatchTower" },
			{ @"Models\Building\WatchTower_HalfBuilt", @"Models\Building\WatchTower" },
		};

		/// <summary>Mesh names the code looks up (Building.AddVariation); other models have one mesh "Mesh".</summary>
		private static readonly Dictionary<string, string[]> MeshNames = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ @"Models\Building\House", new[] { "Base", "Walls", "Roof" } },
			{ @"Models\Building\Store2", new[] { "Base", "Walls", "Roof", "TopRoof", "SignBoard" } },
			{ @"Models\Building\OfficialBuilding", new[] { "Base", "Walls", "Roof", "TopRoof", "SignBoard" } },
			{ @"Models\Building\Restaurant", new[] { "Mesh", "SignBoard" } },
		};

		/// <summary>The skeleton: bone parents (depth-first, parent before child) and absolute bind positions (Z up, metres).</summary>
		private static readonly (int Parent, Vector3 Pos)[] Skeleton = BuildSkeleton();

		private const int Pelvis = 1, Head = 26, HandL = 8, HandR = 33, EquipR = 49, EyeL = 27;

		public static void Write(string name, Action<string, byte[]> add)
		{
			if (name.StartsWith(@"Anims\", StringComparison.OrdinalIgnoreCase))
			{
				add(name, WriteRig());
				return;
			}
			string shortName = name.Substring(name.LastIndexOf('\\') + 1);
			string folder = name.Substring(0, name.LastIndexOf('\\') + 1);
			string textureName = shortName + "_Texture";
			add(folder + textureName, Textures.WriteTexture(4, 4, Textures.ColourFor(name)));

			Layout layout = Layout.Basic;
			if (BumpMapped.ContainsKey(name))
			{
				layout = Layout.Bump;
			}
			else if (name.StartsWith(@"Models\Character\", StringComparison.OrdinalIgnoreCase)
				|| name.EndsWith("_equiped", StringComparison.OrdinalIgnoreCase) || name.EndsWith("_equiped_loaded", StringComparison.OrdinalIgnoreCase)
				|| name.EndsWith("_equiped_unloaded", StringComparison.OrdinalIgnoreCase))
			{
				layout = Layout.Skinned;
			}

			string[] meshes = MeshNames.TryGetValue(name, out string[] m) ? m : new[] { "Mesh" };
			var boxes = new List<(string Mesh, Vector3 Min, Vector3 Max, int Bone)>();
			(Vector3 min, Vector3 max, int bone) = Shape(name, shortName);
			float height = max.Z - min.Z;
			for (int i = 0; i < meshes.Length; ++i)
			{
				// Meshes stack up: one slab of the shape's height each.
				float z0 = min.Z + height * i / meshes.Length;
				float z1 = min.Z + height * (i + 1) / meshes.Length;
				boxes.Add((meshes[i], new Vector3(min.X, min.Y, z0), new Vector3(max.X, max.Y, z1), bone));
			}
			add(name, WriteModel(boxes, layout, textureName));

			if (layout == Layout.Bump)
			{
				foreach (string mesh in meshes)
				{
					add(BumpMapped[name] + "_" + mesh + "_Normal", Textures.WriteTexture(4, 4, Textures.ColourFor("_Normal")));
				}
			}
		}

		/// <summary>A box of a plausible size for each kind of model, and the bone it is skinned to.</summary>
		private static (Vector3, Vector3, int) Shape(string name, string shortName)
		{
			string lower = name.ToLowerInvariant();
			if (lower.StartsWith(@"models\character\"))
			{
				Vector3 head = Skeleton[Head].Pos;
				if (shortName.StartsWith("Head"))
				{
					return (head + new Vector3(-0.09f, -0.1f, -0.12f), head + new Vector3(0.09f, 0.1f, 0.12f), Head);
				}
				if (shortName.StartsWith("Hair"))
				{
					return (head + new Vector3(-0.1f, -0.08f, 0.08f), head + new Vector3(0.1f, 0.12f, 0.16f), Head);
				}
				if (shortName == "Eyes")
				{
					Vector3 eye = Skeleton[EyeL].Pos;
					return (new Vector3(-0.05f, eye.Y - 0.02f, eye.Z - 0.01f), new Vector3(0.05f, eye.Y, eye.Z + 0.01f), Head);
				}
				if (shortName == "Hands" || shortName.StartsWith("Arms"))
				{
					Vector3 hand = Skeleton[HandR].Pos;
					return (hand - new Vector3(0.05f, 0.04f, 0.05f), hand + new Vector3(0.05f, 0.04f, 0.05f), HandR);
				}
				return (new Vector3(-0.2f, -0.12f, 0.05f), new Vector3(0.2f, 0.12f, 1.45f), Pelvis);
			}
			if (lower.StartsWith(@"models\equipment\"))
			{
				Vector3 hand = Skeleton[HandR].Pos;
				if (lower.Contains("_equiped"))
				{
					return (hand - new Vector3(0.03f, 0.2f, 0.03f), hand + new Vector3(0.03f, 0.05f, 0.03f), EquipR);
				}
				return (new Vector3(-0.05f, -0.05f, 0f), new Vector3(0.05f, 0.05f, 0.2f), 0);
			}
			if (lower.StartsWith(@"models\building\"))
			{
				if (lower.Contains("boardedupwindow"))
				{
					return (new Vector3(-0.5f, -0.05f, 0f), new Vector3(0.5f, 0.05f, 1f), 0);
				}
				if (lower.Contains("cordon"))
				{
					return (new Vector3(-2f, -2f, 0f), new Vector3(2f, 2f, 0.5f), 0);
				}
				return (new Vector3(-3f, -3f, 0f), new Vector3(3f, 3f, 4f), 0);
			}
			if (lower.Contains("grass"))
			{
				return (new Vector3(-0.2f, -0.2f, 0f), new Vector3(0.2f, 0.2f, 0.3f), 0);
			}
			return (new Vector3(-0.3f, -0.3f, 0f), new Vector3(0.3f, 0.3f, 1.2f), 0);
		}

		/// <summary>
		/// A Model .xnb: bones (one root), meshes (name, bone, bounding sphere, parts), root bone, tag;
		/// then the shared resources: one vertex buffer and one 16-bit index buffer for the whole
		/// model, and a BasicEffect per part whose texture is an external reference.
		/// </summary>
		private static byte[] WriteModel(List<(string Mesh, Vector3 Min, Vector3 Max, int Bone)> boxes, Layout layout, string textureName)
		{
			var vertices = new MemoryStream();
			var vw = new BinaryWriter(vertices);
			var indices = new List<short>();
			var parts = new List<(int VertexOffset, int NumVertices, int StartIndex, int PrimitiveCount)>();
			foreach (var box in boxes)
			{
				int vertexOffset = (int)(vertices.Length / Stride(layout));
				int startIndex = indices.Count;
				int count = WriteBox(vw, indices, box.Min, box.Max, box.Bone, layout);
				parts.Add((vertexOffset, count, startIndex, (indices.Count - startIndex) / 3));
			}
			vw.Flush();
			int vertexCount = (int)(vertices.Length / Stride(layout));

			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "ModelReader");
			x.W.Write(1u);
			x.WriteObject("Root", typeof(string));
			x.WriteMatrix(Matrix.Identity);
			x.W.Write((byte)0);
			x.W.Write(0u);

			var vertexBuffer = new SharedWriter(w =>
			{
				w.BeginObject(XnbWriter.Content + "VertexBufferReader");
				w.Reader(XnbWriter.Content + "VertexDeclarationReader");
				WriteDeclaration(w, layout);
				w.W.Write((uint)vertexCount);
				w.W.Write(vertices.ToArray());
			});
			var indexBuffer = new SharedWriter(w =>
			{
				w.BeginObject(XnbWriter.Content + "IndexBufferReader");
				w.W.Write(true);
				w.W.Write(indices.Count * 2);
				foreach (short i in indices)
				{
					w.W.Write(i);
				}
			});

			x.W.Write(boxes.Count);
			for (int i = 0; i < boxes.Count; ++i)
			{
				x.WriteObject(boxes[i].Mesh, typeof(string));
				x.W.Write((byte)1);
				Vector3 centre = (boxes[i].Min + boxes[i].Max) * 0.5f;
				x.WriteVector3(centre);
				x.W.Write((boxes[i].Max - centre).Length());
				x.Write7(0);
				x.W.Write(1);
				x.W.Write(parts[i].VertexOffset);
				x.W.Write(parts[i].NumVertices);
				x.W.Write(parts[i].StartIndex);
				x.W.Write(parts[i].PrimitiveCount);
				x.Write7(0);
				x.WriteSharedReference(vertexBuffer, null);
				x.WriteSharedReference(indexBuffer, null);
				x.WriteSharedReference(new SharedWriter(w =>
				{
					w.BeginObject(XnbWriter.Content + "BasicEffectReader");
					w.W.Write(textureName);
					w.WriteVector3(Vector3.One);
					w.WriteVector3(Vector3.Zero);
					w.WriteVector3(Vector3.Zero);
					w.W.Write(16f);
					w.W.Write(1f);
					w.W.Write(false);
				}), null);
			}
			x.W.Write((byte)1);
			x.Write7(0);
			return x.ToArray();
		}

		private static int Stride(Layout layout)
		{
			return layout == Layout.Basic ? 32 : layout == Layout.Bump ? 56 : 88;
		}

		/// <summary>VertexDeclaration: stride, element count, each (offset, format, usage, usage index).</summary>
		private static void WriteDeclaration(XnbWriter w, Layout layout)
		{
			// Formats: 1 Vector2, 2 Vector3, 3 Vector4. Usages: 0 Position, 2 TextureCoordinate,
			// 3 Normal, 4 Binormal, 5 Tangent, 6 BlendIndices, 7 BlendWeight.
			var elements = new List<(int Offset, int Format, int Usage)>();
			switch (layout)
			{
				case Layout.Basic:
					elements.Add((0, 2, 0)); elements.Add((12, 2, 3)); elements.Add((24, 1, 2));
					break;
				case Layout.Bump:
					elements.Add((0, 2, 0)); elements.Add((12, 2, 3)); elements.Add((24, 1, 2));
					elements.Add((32, 2, 5)); elements.Add((44, 2, 4));
					break;
				case Layout.Skinned:
					elements.Add((0, 2, 0)); elements.Add((12, 3, 6)); elements.Add((28, 3, 7));
					elements.Add((44, 2, 3)); elements.Add((56, 1, 2)); elements.Add((64, 2, 5)); elements.Add((76, 2, 4));
					break;
			}
			w.W.Write(Stride(layout));
			w.W.Write(elements.Count);
			foreach (var e in elements)
			{
				w.W.Write(e.Offset);
				w.W.Write(e.Format);
				w.W.Write(e.Usage);
				w.W.Write(0);
			}
		}

		/// <summary>
		/// A box: 6 faces of 4 vertices (outward normals), 12 triangles; returns its vertex count.
		/// Every vertex has its own UV (each face gets its own strip of the texture): the face code
		/// merges vertices that share a UV (CharacterModelManager.CombineMeshParts).
		/// </summary>
		private static int WriteBox(BinaryWriter w, List<short> indices, Vector3 min, Vector3 max, int bone, Layout layout)
		{
			Vector3[] normals = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
			Vector3 centre = (min + max) * 0.5f;
			Vector3 half = (max - min) * 0.5f;
			int vertex = 0;
			int face = 0;
			foreach (Vector3 n in normals)
			{
				// Two axes spanning the face, with u × v = n: the corners below run counter-clockwise
				// seen from outside, and the triangles take them in reverse, as XNA's front faces
				// are clockwise (the default CullCounterClockwise culls the inside).
				Vector3 u = Math.Abs(n.Z) > 0.5f ? Vector3.UnitX : Vector3.UnitZ;
				Vector3 v = Vector3.Cross(n, u);
				Vector2[] uv = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
				Vector3[] corners = { -u - v, u - v, u + v, -u + v };
				for (int c = 0; c < 4; ++c)
				{
					Vector3 p = centre + (n + corners[c]) * half;
					w.Write(p.X); w.Write(p.Y); w.Write(p.Z);
					if (layout == Layout.Skinned)
					{
						w.Write((float)bone); w.Write(0f); w.Write(0f); w.Write(0f);
						w.Write(1f); w.Write(0f); w.Write(0f); w.Write(0f);
					}
					w.Write(n.X); w.Write(n.Y); w.Write(n.Z);
					w.Write((face * 2 + uv[c].X) / 12f); w.Write(uv[c].Y);
					if (layout != Layout.Basic)
					{
						w.Write(u.X); w.Write(u.Y); w.Write(u.Z);
						w.Write(v.X); w.Write(v.Y); w.Write(v.Z);
					}
				}
				int b = vertex;
				indices.AddRange(new[] { (short)b, (short)(b + 2), (short)(b + 1), (short)b, (short)(b + 3), (short)(b + 2) });
				vertex += 4;
				++face;
			}
			return vertex;
		}

		// ---------------------------------------------------------------------------------------

		/// <summary>The animation clip names the game plays.</summary>
		private static readonly string[] ClipNames = (
			"AdjustTie HandsUp Idle1 Idle1_AssaultRifle Idle1_Hammer Idle1_Molotov Idle1_Pistol Idle1_RPG Idle1_Shotgun Idle1_SniperRifle Idle1_WateringCan Idle1_Zombie InjuryPose Panic Pose_ArmsFolded Pose_AssaultRifle Pose_Pistol Pose_Shotgun Pose_Shotgun2 Pose_SniperRifle Sleep "
			+ "Aim_AssaultRifle Aim_AssaultRifle_Down Aim_AssaultRifle_Up Aim_Melee Aim_Molotov Aim_Pistol Aim_Pistol_Down Aim_Pistol_Up Aim_RPG Aim_RPG_Down Aim_RPG_Up Aim_Shotgun Aim_Shotgun_Down Aim_Shotgun_Up Aim_SniperRifle Aim_SniperRifle_Down Aim_SniperRifle_Up Block_Melee "
			+ "Fire_AssaultRifle Fire_AssaultRifle_Dwn Fire_AssaultRifle_Up Fire_Molotov Fire_Pistol Fire_Pistol_Down Fire_Pistol_Up Fire_RPG Fire_RPG_Down Fire_RPG_Up Fire_Shotgun Fire_Shotgun_Down Fire_Shotgun_Up Fire_SniperRifle Fire_SniperRifle_Down Fire_SniperRifle_Up Kick Punch1 Punch2 "
			+ "Equip_AssaultRifle Equip_Hammer Equip_Molotov Equip_Pistol Equip_RPG Equip_Shotgun Equip_SniperRifle Equip_WateringCan Reload_AssaultRifle Reload_Pistol Reload_RPG Reload_Shotgun Reload_SniperRifle Refill_WateringCan "
			+ "Unequip_AssaultRifle Unequip_Hammer Unequip_Molotov Unequip_Pistol Unequip_RPG Unequip_Shotgun Unequip_SniperRifle Unequip_WateringCan "
			+ "Crouch_End Crouch_Idle Crouch_Start Jog_Backward Jog_Forward Jog_Left Jog_Right Run Walk_Backward Walk_Forward Walk_Left Walk_Right Walk_Zombie WalkInjuredLL_Zombie WalkInjuredRL_Zombie "
			+ "Bandage BlockEars Drink Eat HeartAttack InjectSelf ReadFinish ReadLoop ReadStart Repair Smoke Take TakeCorpse Use_Hammer Use_WateringCan "
			+ "HugFinish HugLoop HugShoot HugStart Hugged Damaged_Head Damaged_LeftArm Damaged_LeftLeg Damaged_RightArm Damaged_RightLeg Damaged_Torso GetUp GetUp_Zombie "
			+ "FrontFree FrontStruggle PinnedFree PinnedStruggle RearFree RearStruggle "
			+ "ZombieBiteFail2 ZombieBiteFinish ZombieBiteLoop ZombieBitePrepare ZombieBiteStart ZombieEatCorpse ZombieFrustration ZombieJump ZombieJumpBiteFail ZombieJumpBiteFinish ZombieJumpBiteLoop ZombieJumpBitePrepare ZombieJumpBiteStart"
			).Split(' ');

		/// <summary>
		/// Clips that the game's AnimationManager gives events later than one second into the clip
		/// (the building hammer's Build event at 2 s, the watering can's end at 1.75 s...): they
		/// last a little longer than their last event, or the event would never fire. Every other
		/// clip lasts one second.
		/// </summary>
		private static readonly Dictionary<string, double> LongClipSeconds = new Dictionary<string, double> {
			{ "Bandage", 1.6 }, { "Drink", 1.6 }, { "HeartAttack", 2.1 }, { "InjectSelf", 1.45 },
			{ "Reload_AssaultRifle", 1.3 }, { "Reload_Pistol", 1.3 }, { "Reload_SniperRifle", 1.3 },
			{ "Repair", 4.6 }, { "Smoke", 1.95 }, { "Use_Hammer", 2.1 }, { "Use_WateringCan", 1.85 },
			{ "ZombieEatCorpse", 1.35 }, { "ZombieFrustration", 2.35 },
		};

		/// <summary>Anims\Animations-Base: a model with one bone and no meshes whose Tag is the SkinningData.</summary>
		private static byte[] WriteRig()
		{
			int n = Skeleton.Length;
			var bindPose = new List<Matrix>();
			var absolute = new List<Matrix>();
			var inverse = new List<Matrix>();
			var parents = new List<int>();
			var names = new List<string>();
			string[] boneNames = BoneNames();
			for (int i = 0; i < n; ++i)
			{
				Vector3 parentPos = Skeleton[i].Parent >= 0 ? Skeleton[Skeleton[i].Parent].Pos : Vector3.Zero;
				bindPose.Add(Matrix.CreateTranslation(Skeleton[i].Pos - parentPos));
				absolute.Add(Matrix.CreateTranslation(Skeleton[i].Pos));
				inverse.Add(Matrix.CreateTranslation(-Skeleton[i].Pos));
				parents.Add(Skeleton[i].Parent);
				names.Add(boneNames[i]);
			}
			var clips = new Dictionary<string, AnimationClip>();
			foreach (string clip in ClipNames)
			{
				var frames = new List<AnimationFrame> { new AnimationFrame(bindPose.ToArray(), TimeSpan.Zero) };
				double seconds;
				if (!LongClipSeconds.TryGetValue(clip, out seconds))
					seconds = 1.0;
				clips[clip] = new AnimationClip(TimeSpan.FromSeconds(seconds), frames);
			}
			var skinning = new SkinningData(clips, bindPose, absolute, inverse, parents, names);

			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "ModelReader");
			x.W.Write(1u);
			x.WriteObject("Root", typeof(string));
			x.WriteMatrix(Matrix.Identity);
			x.W.Write((byte)0);
			x.W.Write(0u);
			x.W.Write(0);
			x.W.Write((byte)1);
			x.WriteObject(skinning, typeof(object));
			return x.ToArray();
		}

		private static string[] BoneNames()
		{
			return ("Skeleton pelvis spine3 spine2 spine1 clavicle_L shoulder_L elbow_L hand_L finger_2_1_L finger_2_2_L finger_2_3_L finger_1_1_L finger_1_2_L finger_1_3_L "
				+ "finger_3_1_L finger_3_2_L finger_3_3_L finger_4_1_L finger_4_2_L finger_4_3_L finger_5_1_L finger_5_2_L finger_5_3_L equip_L neck head eye_L eye_R mouth "
				+ "clavicle_R shoulder_R elbow_R hand_R finger_2_1_R finger_2_2_R finger_2_3_R finger_3_1_R finger_3_2_R finger_3_3_R finger_4_1_R finger_4_2_R finger_4_3_R "
				+ "finger_1_1_R finger_1_2_R finger_1_3_R finger_5_1_R finger_5_2_R finger_5_3_R equip_R upperleg_R knee_R ankle_R foot_R upperleg_L knee_L ankle_L foot_L").Split(' ');
		}

		/// <summary>
		/// The 58 bones in the game's Bone order: root, pelvis, spine, left arm and fingers, neck and
		/// head, right arm and fingers, legs; each at a distinct position of a 1.7 m figure facing -Y.
		/// </summary>
		private static (int, Vector3)[] BuildSkeleton()
		{
			var s = new (int, Vector3)[58];
			s[0] = (-1, Vector3.Zero);
			s[1] = (0, new Vector3(0, 0, 1.0f));
			s[2] = (1, new Vector3(0, 0, 1.1f));
			s[3] = (2, new Vector3(0, 0, 1.2f));
			s[4] = (3, new Vector3(0, 0, 1.3f));
			Arm(s, 5, 4, 1f);
			s[25] = (4, new Vector3(0, 0, 1.5f));
			s[26] = (25, new Vector3(0, 0, 1.62f));
			s[27] = (26, new Vector3(0.03f, -0.08f, 1.65f));
			s[28] = (26, new Vector3(-0.03f, -0.08f, 1.65f));
			s[29] = (26, new Vector3(0, -0.09f, 1.57f));
			Arm(s, 30, 4, -1f);
			Leg(s, 50, -1f);
			Leg(s, 54, 1f);
			return s;
		}

		/// <summary>Clavicle, shoulder, elbow, hand, 5 fingers of 3 bones, equip bone; side +1 left, -1 right.</summary>
		private static void Arm((int, Vector3)[] s, int first, int spine, float side)
		{
			s[first] = (spine, new Vector3(0.08f * side, 0, 1.45f));
			s[first + 1] = (first, new Vector3(0.2f * side, 0, 1.45f));
			s[first + 2] = (first + 1, new Vector3(0.45f * side, 0, 1.45f));
			s[first + 3] = (first + 2, new Vector3(0.7f * side, 0, 1.45f));
			int hand = first + 3;
			for (int f = 0; f < 5; ++f)
			{
				for (int j = 0; j < 3; ++j)
				{
					int index = hand + 1 + f * 3 + j;
					s[index] = (j == 0 ? hand : index - 1, new Vector3((0.75f + 0.025f * j) * side, -0.02f + 0.01f * f, 1.45f));
				}
			}
			s[hand + 16] = (hand, new Vector3(0.72f * side, -0.05f, 1.45f));
		}

		/// <summary>Upper leg, knee, ankle, foot.</summary>
		private static void Leg((int, Vector3)[] s, int first, float side)
		{
			s[first] = (1, new Vector3(0.1f * side, 0, 0.95f));
			s[first + 1] = (first, new Vector3(0.1f * side, 0, 0.5f));
			s[first + 2] = (first + 1, new Vector3(0.1f * side, 0, 0.08f));
			s[first + 3] = (first + 2, new Vector3(0.1f * side, -0.1f, 0.02f));
		}
	}
}
