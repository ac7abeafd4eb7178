// Stands in for the XNA content pipeline and the missing shaders: each of the game's 19 effects is
// written as a MonoGame MGFX (version 10, OpenGL profile) effect with exactly the parameters (and
// their types), technique and passes that the code looks up, and a plain
// flat-colour GLSL shader per pass: positions are transformed as the code's matrices say, and the
// colour is the pass's texture, tint or a constant.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentBuilder
{
	public static class Effects
	{
		/// <summary>
		/// Each effect: technique name; passes as name=vertexKind/pixelKind; parameters as name:type.
		/// Types: f float, v2/v3/v4 vectors, m float4x4, m43xN float4x3[N], v2xN float2[N], t texture2D.
		/// Vertex kinds: wvp (WorldViewProj), w_vp (World then ViewProj), skin (Bones then
		/// WorldViewProj), inst (instance rows in BLENDWEIGHT0-3 then ViewProj), proj (Proj),
		/// screen (clip-space positions as given).
		/// Pixel kinds: tex:T (texture T), texmul:T:C (T times float4 C), texfade:T:F (T times float F),
		/// texalpha:T:A (T with alpha A), texva:T (T times COLOR0's alpha: the terrain's layer
		/// weight), texta:T (T with alpha TEXCOORD1.x: VertexPositionTextureAlpha's alpha), col:C (float4 C), vcol (COLOR0),
		/// const:r,g,b,a, discard (draws nothing).
		/// </summary>
		private static readonly Dictionary<string, string[]> Specs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "BasicModel", new[] { "Technique0",
				"BasicModelPass=w_vp/texmul:Texture:Col BumpMappedModelPass=w_vp/texmul:Texture:Col TransparentBasicModelPass=w_vp/texmul:Texture:Col TransparentBumpMappedModelPass=w_vp/texmul:Texture:Col DecalPass=w_vp/discard",
				"ViewProj:m World:m ShadowWorldViewProj:m CamPos:v3 CamParams:v2 LightDirection:v3 LightAmbientColour:v3 LightDiffuseColour:v3 Col:v4 ShadowMap:t ShadowMapParams:v4 Texture:t BumpMap:t FogOfWar:t TerrainSize:v3 MeshId:f DecalInvTransform:m" } },
			{ "SkinnedModel", new[] { "SkinnedModelTechnique",
				"SkinnedModelPass=skin/tex:Texture0 SkinnedModelBlendedPass=skin/tex:Texture0 SkinnedModelDoubleBlendedPass=skin/tex:Texture0 EyesPass=skin/tex:Texture0 HeadPass=skin/tex:Texture0 HeadDoubleBlendedPass=skin/tex:Texture0 "
				+ "TransparentSkinnedModelPass=skin/texalpha:Texture0:Alpha TransparentSkinnedModelBlendedPass=skin/texalpha:Texture0:Alpha TransparentSkinnedModelDoubleBlendedPass=skin/texalpha:Texture0:Alpha TransparentEyesPass=skin/texalpha:Texture0:Alpha TransparentHeadPass=skin/texalpha:Texture0:Alpha TransparentHeadDoubleBlendedPass=skin/texalpha:Texture0:Alpha "
				+ "DecalPass=skin/discard DecalHeadPass=skin/discard ZOnlyPass=skin/const:0,0,0,1 ZOnlyHeadPass=skin/const:0,0,0,1",
				"WorldViewProj:m World:m ShadowWorldViewProj:m Bones:m43x58 DecalInvTransform:m CamPos:v3 CamParams:v2 LightDirection:v3 SpecularLightDirection:v3 LightAmbientColour:v3 LightDiffuseColour:v3 LightSpecularColour:v3 "
				+ "FillLightDirection:v3 FillLightColour:v3 BackLightDirection:v3 BackLightColour:v3 FacialHairColour:v4 ShadowMap:t ShadowMapParams:v4 Texture0:t Texture1:t Texture01:t Texture11:t FacialHairTexture:t "
				+ "TextureBlend:f TextureDoubleBlend:f Alpha:f WrinklesBumpMap:t WrinklesAmount:f ZombieEyeTexture:t ZombieEyeAmount_BlackEyeDistMinMax:v3 ExpressionsWeights:v3 FacialFeaturesWeights:v4 SpeakingAndBlinkingWeights:v3 MeshId:f" } },
			{ "SkinnedModelShadow", new[] { "ShadowMapTechnique",
				"ShadowMapPass=skin/const:1,1,1,1 HeadShadowMapPass=skin/const:1,1,1,1",
				"WorldViewProj:m Bones:m43x58 FacialFeaturesWeights:v4 ExpressionsWeights:v3 SpeakingAndBlinkingWeights:v3" } },
			{ "BasicModelShadow", new[] { "ShadowMapTechnique",
				"ShadowMapPass=wvp/const:1,1,1,1 ZOnlyPass=w_vp/const:0,0,0,1",
				"WorldViewProj:m World:m ViewProj:m" } },
			{ "Terrain", new[] { "Technique1",
				"DepthPass=wvp/const:0,0,0,1 TexturePass=wvp/texva:Tex ShadowMapPass=wvp/const:1,1,1,1",
				"WorldViewProj:m ShadowWorldViewProj:m LightDirection:v3 LightAmbientColour:v3 LightDiffuseColour:v3 ViewDirection:v3 CamPos:v3 CamParams:v2 ShadowMap:t ShadowMapParams:v4 FogOfWar:t TerrainSize:v3 Tex:t Bump:t" } },
			{ "Grass", new[] { "InstancedModelTechnique",
				"InstancedModelPass=inst/tex:Texture",
				"ViewProj:m ShadowWorldViewProj:m CamPos:v3 CamParams:v2 LightDirection:v3 LightAmbientColour:v3 LightDiffuseColour:v3 ShadowMap:t ShadowMapParams:v4 Texture:t FogOfWar:t TerrainSize:v3" } },
			{ "GrassShadow", new[] { "ShadowMapTechnique",
				"ShadowMapPass=inst/const:1,1,1,1",
				"ViewProj:m Texture:t" } },
			{ "Particle", new[] { "Technique1",
				"Pass1=wvp/texta:Tex LitPass=wvp/texta:Tex",
				"WorldViewProj:m Tex:t LightAmbientColour:v3 LightDiffuseColour:v3 LightDirection:v3 CamDirection:v3 ShadowMap:t ShadowWorldViewProj:m ShadowMapParams:v4" } },
			{ "Minimap", new[] { "Technique1",
				"TerrainPass=wvp/tex:Tex DotPass=wvp/vcol FrustumPass=wvp/const:1,1,1,0.5 FrustumOutlinePass=wvp/const:1,1,1,1",
				"WorldViewProj:m Tex:t FogOfWar:t TerrainSize:v3" } },
			{ "DynamicGeometry", new[] { "Technique1",
				"Pass1=wvp/tex:Tex Pass2=wvp/texmul:Tex:Col",
				"WorldViewProj:m Tex:t Col:v4" } },
			{ "Copy", new[] { "Technique1",
				"Copy=screen/tex:Tex BilinearCopy=screen/tex:Tex BilinearCopyWithFade=screen/texfade:Tex:Fade",
				"Tex:t Fade:f" } },
			{ "Portrait", new[] { "Technique1",
				"TexPass=proj/col:PanelColTop NoTexPass=proj/col:PanelColTop",
				"Proj:m Tex:t PanelColTop:v4 PanelColBottom:v4 PanelVerts:v2x4 CharacterRect:v4 ScreenSize:v2" } },
			{ "ButtonTimeout", new[] { "Technique1",
				"Pass1=proj/col:TimeoutCol",
				"Proj:m Timeout:f RingCol:v4 TimeoutCol:v4" } },
			{ "Sky", new[] { "Technique1",
				"Pass1=wvp/const:0.55,0.7,0.9,1",
				"WorldViewProj:m CamPos:v3 DirToSun:v3 LightAngle_SunGlow:v2 ASLUT:t" } },
			{ "SelectionCircle", new[] { "Technique1",
				"Pass1=wvp/col:OuterCol",
				"WorldViewProj:m OuterCol:v4 InnerCol:v4 BloodLossColAmount:f" } },
			{ "SelectionRect", new[] { "Technique1",
				"Pass1=wvp/col:OuterCol",
				"WorldViewProj:m OuterCol:v4 InnerCol:v4 Extents:v2 DamageColAmount:f" } },
			{ "Blur", new[] { "Technique1",
				"GaussianBlurStage1=screen/tex:Tex GaussianBlurStage2=screen/tex:Tex",
				"Tex:t TexSize:v2" } },
			{ "DepthOfField", new[] { "Technique1",
				"GaussianBlurStage1=screen/tex:Tex GaussianBlurStage2=screen/tex:Tex DoF=screen/tex:Tex",
				"DofMinZ:f DofMaxZ:f Tex:t BlurTex:t" } },
			{ "Outline", new[] { "Technique1",
				"Outline=screen/tex:Tex OutlineAddAlpha=screen/tex:Tex",
				"Tex:t NormalAndMeshId:t EdgeWidth:f EdgeIntensity:f NormalThreshold:f DepthThreshold:f NormalSensitivity:f DepthSensitivity:f MeshIdSensitivity:f EyeSensitivity:f ScreenResolution:v2" } },
		};

		private class Param
		{
			public string Name;
			public string Type;
			public int Count;

			/// <summary>Vec4 registers the parameter takes in a constant buffer.</summary>
			public int Registers
			{
				get
				{
					switch (this.Type)
					{
						case "m": return 4;
						case "m43": return 3 * this.Count;
						case "v2x": return this.Count;
						default: return 1;
					}
				}
			}
		}

		/// <summary>A compiled shader: GLSL text, its constant buffer parameters, samplers, attributes.</summary>
		private class ShaderDef
		{
			public bool Vertex;
			public string Code;
			public List<Param> Uniforms = new List<Param>();
			public List<Param> Samplers = new List<Param>();
			public List<(string Name, int Usage, int Index)> Attributes = new List<(string, int, int)>();
		}

		private const int UsagePosition = 0, UsageColor = 1, UsageTexCoord = 2, UsageBlendIndices = 6, UsageBlendWeight = 7;

		/// <summary>The effect xnb: EffectReader reads the MGFX byte count and the MGFX bytes.</summary>
		public static byte[] Write(string assetName)
		{
			string name = assetName.Substring(assetName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
			byte[] mgfx = BuildMgfx(name);
			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "EffectReader");
			x.W.Write(mgfx.Length);
			x.W.Write(mgfx);
			return x.ToArray();
		}

		private static List<Param> ParseParams(string spec)
		{
			var list = new List<Param>();
			foreach (string p in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = p.Split(':');
				var param = new Param { Name = f[0], Type = f[1], Count = 1 };
				int xi = f[1].IndexOf('x');
				if (xi > 0)
				{
					param.Type = f[1].Substring(0, xi + (f[1].StartsWith("v2") ? 1 : 0));
					param.Count = int.Parse(f[1].Substring(xi + 1));
				}
				list.Add(param);
			}
			return list;
		}

		/// <summary>
		/// MGFX v10: signature "MGFX", version 10, profile 0 (OpenGL), effect key; constant buffers
		/// (name, size, parameter indexes and byte offsets); shaders (stage, GLSL, samplers, constant
		/// buffer indexes, attributes); parameters; techniques with passes (shader indexes, no
		/// state objects); the signature again.
		/// </summary>
		public static byte[] BuildMgfx(string effectName)
		{
			string[] spec = Specs[effectName];
			List<Param> parameters = ParseParams(spec[2]);
			var passes = spec[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p =>
			{
				string[] nv = p.Split('=');
				string[] kinds = nv[1].Split('/');
				return (Name: nv[0], Vs: kinds[0], Ps: kinds[1]);
			}).ToList();

			var shaders = new List<ShaderDef>();
			var shaderIndex = new Dictionary<string, int>();
			var passShaders = new List<(int, int)>();
			foreach (var pass in passes)
			{
				int vs = GetShader(shaders, shaderIndex, "vs:" + pass.Vs, () => VertexShader(pass.Vs, parameters));
				int ps = GetShader(shaders, shaderIndex, "ps:" + pass.Ps, () => PixelShader(pass.Ps, parameters));
				passShaders.Add((vs, ps));
			}

			var ms = new MemoryStream();
			var w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(Encoding.ASCII.GetBytes("MGFX"));
			w.Write((byte)10);
			w.Write((byte)0);
			w.Write(StableHash(effectName + spec[1] + spec[2]));

			// One constant buffer per shader that has uniforms.
			var bufferOf = new Dictionary<int, int>();
			var buffers = new List<ShaderDef>();
			for (int i = 0; i < shaders.Count; ++i)
			{
				if (shaders[i].Uniforms.Count > 0)
				{
					bufferOf[i] = buffers.Count;
					buffers.Add(shaders[i]);
				}
			}
			w.Write(buffers.Count);
			foreach (ShaderDef s in buffers)
			{
				w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
				w.Write((short)(s.Uniforms.Sum(u => u.Registers) * 16));
				w.Write(s.Uniforms.Count);
				int offset = 0;
				foreach (Param u in s.Uniforms)
				{
					w.Write(parameters.IndexOf(u));
					w.Write((ushort)offset);
					offset += u.Registers * 16;
				}
			}

			w.Write(shaders.Count);
			for (int i = 0; i < shaders.Count; ++i)
			{
				ShaderDef s = shaders[i];
				w.Write(s.Vertex);
				byte[] code = Encoding.ASCII.GetBytes(s.Code);
				w.Write(code.Length);
				w.Write(code);
				w.Write((byte)s.Samplers.Count);
				for (int k = 0; k < s.Samplers.Count; ++k)
				{
					w.Write((byte)0);
					w.Write((byte)k);
					w.Write((byte)k);
					w.Write(false);
					w.Write("ps_s" + k);
					w.Write((byte)parameters.IndexOf(s.Samplers[k]));
				}
				if (bufferOf.TryGetValue(i, out int b))
				{
					w.Write((byte)1);
					w.Write((byte)b);
				}
				else
				{
					w.Write((byte)0);
				}
				w.Write((byte)s.Attributes.Count);
				foreach (var a in s.Attributes)
				{
					w.Write(a.Name);
					w.Write((byte)a.Usage);
					w.Write((byte)a.Index);
					w.Write((short)0);
				}
			}

			w.Write(parameters.Count);
			foreach (Param p in parameters)
			{
				WriteParameter(w, p);
			}

			w.Write(1);
			w.Write(spec[0]);
			w.Write(0);
			w.Write(passes.Count);
			for (int i = 0; i < passes.Count; ++i)
			{
				w.Write(passes[i].Name);
				w.Write(0);
				w.Write(passShaders[i].Item1);
				w.Write(passShaders[i].Item2);
				w.Write(false);
				w.Write(false);
				w.Write(false);
			}
			w.Write(Encoding.ASCII.GetBytes("MGFX"));
			w.Flush();
			return ms.ToArray();
		}

		private static int GetShader(List<ShaderDef> shaders, Dictionary<string, int> index, string key, Func<ShaderDef> make)
		{
			if (!index.TryGetValue(key, out int i))
			{
				i = shaders.Count;
				shaders.Add(make());
				index[key] = i;
			}
			return i;
		}

		/// <summary>A deterministic effect key (MonoGame caches effects by it).</summary>
		private static int StableHash(string s)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in s)
				{
					h = (h ^ c) * 16777619;
				}
				return h;
			}
		}

		/// <summary>
		/// A parameter: class, type, name, semantic, annotations, rows, columns, elements, struct
		/// members, then (for a plain numeric value) rows × columns floats.
		/// </summary>
		private static void WriteParameter(BinaryWriter w, Param p)
		{
			switch (p.Type)
			{
				case "t":
					WriteParameterHeader(w, 3, 7, p.Name, 0, 0);
					w.Write(0);
					w.Write(0);
					break;
				case "m43":
					WriteParameterHeader(w, 2, 3, p.Name, 4, 3);
					w.Write(p.Count);
					for (int i = 0; i < p.Count; ++i)
					{
						WriteParameterHeader(w, 2, 3, "", 4, 3);
						w.Write(0);
						w.Write(0);
						WriteFloats(w, 12);
					}
					w.Write(0);
					break;
				case "v2x":
					WriteParameterHeader(w, 1, 3, p.Name, 1, 2);
					w.Write(p.Count);
					for (int i = 0; i < p.Count; ++i)
					{
						WriteParameterHeader(w, 1, 3, "", 1, 2);
						w.Write(0);
						w.Write(0);
						WriteFloats(w, 2);
					}
					w.Write(0);
					break;
				default:
					int cls = p.Type == "f" ? 0 : p.Type == "m" ? 2 : 1;
					int rows = p.Type == "m" ? 4 : 1;
					int columns = p.Type == "m" ? 4 : p.Type == "f" ? 1 : p.Type[1] - '0';
					WriteParameterHeader(w, cls, 3, p.Name, rows, columns);
					w.Write(0);
					w.Write(0);
					WriteFloats(w, rows * columns);
					break;
			}
		}

		private static void WriteParameterHeader(BinaryWriter w, int cls, int type, string name, int rows, int columns)
		{
			w.Write((byte)cls);
			w.Write((byte)type);
			w.Write(name);
			w.Write("");
			w.Write(0);
			w.Write((byte)rows);
			w.Write((byte)columns);
		}

		private static void WriteFloats(BinaryWriter w, int count)
		{
			for (int i = 0; i < count; ++i)
			{
				w.Write(0f);
			}
		}

		// ---------------------------------------------------------------------------------------
		// GLSL in the form MonoGame's OpenGL shaders take (as its effect compiler emits them):
		// one vec4 uniform array per stage, attributes vs_vN, samplers ps_sN, posFixup applied.

		private const string VsHeader = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n\n";
		private const string PsHeader = "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n\n";

		private static Param Find(List<Param> parameters, string name)
		{
			Param p = parameters.FirstOrDefault(q => q.Name == name);
			if (p == null)
			{
				throw new InvalidDataException("Effect spec uses an undeclared parameter " + name);
			}
			return p;
		}

		private static ShaderDef VertexShader(string kind, List<Param> parameters)
		{
			var s = new ShaderDef { Vertex = true };
			var body = new StringBuilder();
			int register = 0;
			Func<string, int> uniform = name =>
			{
				Param p = Find(parameters, name);
				s.Uniforms.Add(p);
				int at = register;
				register += p.Registers;
				return at;
			};
			Func<string, int, int, string> attribute = (name, usage, index) =>
			{
				s.Attributes.Add((name, usage, index));
				return name;
			};
			attribute("vs_v0", UsagePosition, 0);
			attribute("vs_v1", UsageTexCoord, 0);
			attribute("vs_v2", UsageColor, 0);
			attribute("vs_v7", UsageTexCoord, 1);
			body.Append("\tvec4 p = vec4(vs_v0.xyz, 1.0);\n");
			switch (kind)
			{
				case "wvp":
					body.Append(Transform("p", "p", uniform("WorldViewProj")));
					break;
				case "proj":
					body.Append(Transform("p", "p", uniform("Proj")));
					break;
				case "w_vp":
					body.Append(Transform("p", "p", uniform("World")));
					body.Append(Transform("p", "p", uniform("ViewProj")));
					break;
				case "skin":
				{
					attribute("vs_v3", UsageBlendIndices, 0);
					int bones = uniform("Bones");
					int wvp = uniform("WorldViewProj");
					body.Append("\tint b = " + bones + " + int(vs_v3.x + 0.5) * 3;\n");
					body.Append("\tp = vec4(dot(p, vs_uniforms_vec4[b]), dot(p, vs_uniforms_vec4[b + 1]), dot(p, vs_uniforms_vec4[b + 2]), 1.0);\n");
					body.Append(Transform("p", "p", wvp));
					break;
				}
				case "inst":
				{
					attribute("vs_v3", UsageBlendWeight, 0);
					attribute("vs_v4", UsageBlendWeight, 1);
					attribute("vs_v5", UsageBlendWeight, 2);
					attribute("vs_v6", UsageBlendWeight, 3);
					body.Append("\tp = p.x * vs_v3 + p.y * vs_v4 + p.z * vs_v5 + vs_v6;\n");
					body.Append(Transform("p", "p", uniform("ViewProj")));
					break;
				}
				case "screen":
					break;
				default:
					throw new InvalidDataException("Unknown vertex kind " + kind);
			}
			var code = new StringBuilder(VsHeader);
			if (register > 0)
			{
				code.Append("uniform vec4 vs_uniforms_vec4[" + register + "];\n");
			}
			code.Append("uniform vec4 posFixup;\n");
			foreach (var a in s.Attributes)
			{
				code.Append("attribute vec4 " + a.Name + ";\n");
			}
			code.Append("varying vec4 vTexCoord0;\nvarying vec4 vTexCoord1;\nvarying vec4 vFrontColor;\n\nvoid main()\n{\n");
			code.Append(body);
			code.Append("\tgl_Position = p;\n\tvTexCoord0 = vs_v1;\n\tvTexCoord1 = vs_v7;\n\tvFrontColor = vs_v2;\n");
			code.Append("\tgl_Position.y = gl_Position.y * posFixup.y;\n");
			code.Append("\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n");
			code.Append("\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
			s.Code = code.ToString();
			return s;
		}

		/// <summary>
		/// A row vector times a matrix whose columns MonoGame stores in 4 consecutive registers
		/// (EffectParameter keeps matrices transposed).
		/// </summary>
		private static string Transform(string result, string v, int at)
		{
			return "\t" + result + " = vec4(dot(" + v + ", vs_uniforms_vec4[" + at + "]), dot(" + v + ", vs_uniforms_vec4[" + (at + 1) + "]), dot("
				+ v + ", vs_uniforms_vec4[" + (at + 2) + "]), dot(" + v + ", vs_uniforms_vec4[" + (at + 3) + "]));\n";
		}

		private static ShaderDef PixelShader(string kind, List<Param> parameters)
		{
			var s = new ShaderDef { Vertex = false };
			string[] f = kind.Split(':');
			string colour;
			Func<string, string> sampler = name =>
			{
				s.Samplers.Add(Find(parameters, name));
				return "texture2D(ps_s" + (s.Samplers.Count - 1) + ", vTexCoord0.xy)";
			};
			Func<string, string> uniform = name =>
			{
				s.Uniforms.Add(Find(parameters, name));
				return "ps_uniforms_vec4[" + (s.Uniforms.Count - 1) + "]";
			};
			switch (f[0])
			{
				case "tex":
					colour = sampler(f[1]);
					break;
				case "texmul":
					colour = sampler(f[1]) + " * " + uniform(f[2]);
					break;
				case "texfade":
					colour = sampler(f[1]) + " * vec4(" + uniform(f[2]) + ".xxx, 1.0)";
					break;
				case "texalpha":
					colour = sampler(f[1]) + " * vec4(1.0, 1.0, 1.0, " + uniform(f[2]) + ".x)";
					break;
				case "texva":
					colour = sampler(f[1]) + " * vec4(vFrontColor.www, 1.0)";
					break;
				case "texta":
					colour = sampler(f[1]) + " * vec4(1.0, 1.0, 1.0, vTexCoord1.x)";
					break;
				case "col":
					colour = uniform(f[1]);
					break;
				case "vcol":
					colour = "vFrontColor";
					break;
				case "const":
					colour = "vec4(" + f[1] + ")";
					break;
				case "discard":
					colour = null;
					break;
				default:
					throw new InvalidDataException("Unknown pixel kind " + kind);
			}
			var code = new StringBuilder(PsHeader);
			if (s.Uniforms.Count > 0)
			{
				code.Append("uniform vec4 ps_uniforms_vec4[" + s.Uniforms.Count + "];\n");
			}
			for (int i = 0; i < s.Samplers.Count; ++i)
			{
				code.Append("uniform sampler2D ps_s" + i + ";\n");
			}
			code.Append("varying vec4 vTexCoord0;\nvarying vec4 vTexCoord1;\nvarying vec4 vFrontColor;\n\nvoid main()\n{\n");
			code.Append(colour == null ? "\tdiscard;\n" : "\tgl_FragColor = " + colour + ";\n");
			code.Append("}\n");
			s.Code = code.ToString();
			return s;
		}
	}
}
