/*
 * Owns the three gallery portraits, the shared portrait effect and the character database read
 * from CharacterDatabase.cdb, all reached through the static Instance that Load creates. Callers
 * reset with ClearPortraits, assign characters with SetPortrait, lay out the panels with
 * SetupPanels (which marks the gallery valid), and render the character images with
 * GeneratePortraits. Generation borrows the main view's render targets for Pip's draw calls and
 * restores Pip's own afterwards.
 */
namespace ZombieApocalypse
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal class PortraitGallery
    {
        public CharactersDatabase CharactersDatabase;
        private Character FakeCharacter;
        public static bool BottomHalf = false;
        public bool IsValid;
        public Portrait[] Portraits = new Portrait[3];
        public PortraitEffect _portraitEffect;
        public static PortraitGallery Instance;

        /// <summary>
        /// Both parameters are ignored. Construction gets the database through TitleContainer and
        /// the device through GameImpl.
        /// </summary>
        public static void Load(GraphicsDevice graphicsDevice, ContentManager content)
        {
            Instance = new PortraitGallery();
        }

        public PortraitGallery()
        {
            // The portraits must exist before SetupRenderTargets runs, and that call needs the
            // graphics device and the main view render target to be created already.
            for (int i = 0; i < this.Portraits.Length; i++)
            {
                this.Portraits[i] = new Portrait();
            }
            this.SetupRenderTargets();
            this._portraitEffect = new PortraitEffect();
            this.CharactersDatabase = new CharactersDatabase();
            using (Stream stream = TitleContainer.OpenStream("CharacterDatabase.cdb"))
            {
                using (CustomBinaryReader reader = new CustomBinaryReader(stream))
                {
                    this.CharactersDatabase.Reflect(reader);
                }
            }
            this.FakeCharacter = new Character();
        }

        /// <summary>
        /// Each target is recreated at the main view's current size, replacing the previous one.
        /// </summary>
        public void SetupRenderTargets()
        {
            for (int i = 0; i < this.Portraits.Length; i++)
            {
                this.Portraits[i].SetupRenderTarget();
            }
        }

        public void ClearPortraits()
        {
            // Only UniqueID and the transition state are reset; PanelCol, Dir and PanelVerts keep
            // their old values. IsValid stays false until SetupPanels runs.
            this.IsValid = false;
            for (int i = 0; i < this.Portraits.Length; i++)
            {
                this.Portraits[i].UniqueID = null;
                this.Portraits[i].Transition = 0f;
                this.Portraits[i].TransitioningIn = false;
                this.Portraits[i].CentreOnScreen = false;
            }
        }

        public void SetPortrait(int i, string uniqueID, Color col, Vector2 dir)
        {
            // i is not range-checked and must be 0, 1 or 2.
            this.Portraits[i].UniqueID = uniqueID;
            this.Portraits[i].PanelCol = col;
            this.Portraits[i].Dir = dir;
        }

        public void SetupPanels(float lefty0, float lefty1, float righty0, float righty1, float topx0, float topx1, float bottomx0, float bottomx1)
        {
            // The top edge runs from (0, lefty0) to (1280, righty0), and the bottom edge from (0,
            // lefty1) to (1280, righty1). The topx and bottomx values mark the two dividers along
            // each edge, and each panel stops border units short of a divider, leaving a 20-unit
            // gap. With topx0 at 400, portrait 0's top-right corner lies 390/1280 of the way along
            // the top edge, and portrait 1's top-left corner lies 410/1280 of the way.
            float border = 10f;
            Vector2 avLeft = new Vector2(0f, lefty0);
            Vector2 bvLeft = new Vector2(0f, lefty1);
            Vector2 avRight = new Vector2(1280f, righty0);
            Vector2 bvRight = new Vector2(1280f, righty1);
            this.Portraits[0].PanelVerts[0] = avLeft;
            this.Portraits[0].PanelVerts[1] = MathUtil.Lerp(avLeft, avRight, ((topx0 - border) / 1280f));
            this.Portraits[0].PanelVerts[2] = MathUtil.Lerp(bvLeft, bvRight, ((bottomx0 - border) / 1280f));
            this.Portraits[0].PanelVerts[3] = bvLeft;
            this.Portraits[1].PanelVerts[0] = MathUtil.Lerp(avLeft, avRight, ((topx0 + border) / 1280f));
            this.Portraits[1].PanelVerts[1] = MathUtil.Lerp(avLeft, avRight, ((topx1 - border) / 1280f));
            this.Portraits[1].PanelVerts[2] = MathUtil.Lerp(bvLeft, bvRight, ((bottomx1 - border) / 1280f));
            this.Portraits[1].PanelVerts[3] = MathUtil.Lerp(bvLeft, bvRight, ((bottomx0 + border) / 1280f));
            this.Portraits[2].PanelVerts[0] = MathUtil.Lerp(avLeft, avRight, ((topx1 + border) / 1280f));
            this.Portraits[2].PanelVerts[1] = avRight;
            this.Portraits[2].PanelVerts[2] = bvRight;
            this.Portraits[2].PanelVerts[3] = MathUtil.Lerp(bvLeft, bvRight, ((bottomx1 + border) / 1280f));
            this.IsValid = true;
        }

        public void GeneratePortraits()
        {
            // The middle portrait's image is centred on screen rather than on its own panel.
            this.Portraits[1].CentreOnScreen = true;
            GC.Collect();
            GraphicsDevice graphicsDevice = GameImpl.Instance.GraphicsDevice;
            RenderTarget2D pipRenderTarget = Pip._pipRenderTarget;
            RenderTarget2D pipNormalAndMeshIdRT = Pip._pipNormalAndMeshIdRT;
            RenderTarget2D pipOutlineRT = Pip._pipOutlineRT;
            RenderTargetBinding[] pipRenderTargetBindings = Pip._pipRenderTargetBindings;
            // Pip's targets are saved and swapped for the main view's so that DrawCommon renders
            // at full view size. They are restored after the loop.
            Pip._pipRenderTarget = Session._mainViewRenderTarget;
            Pip._pipNormalAndMeshIdRT = Session._mainViewNormalAndMeshIdRT;
            Pip._pipOutlineRT = Session._mainViewOutlineRT;
            Pip._pipRenderTargetBindings = Session._mainViewRenderTargetBindings;
            for (int i = 0; i < this.Portraits.Length; i++)
            {
                CharacterData charData = this.CharactersDatabase.FindCharacterData(this.Portraits[i].UniqueID);
                // Portraits with no matching record are skipped and keep whatever their target
                // already held.
                if (charData != null)
                {
                    this.FakeCharacter.SetupFakeCharacter(charData);
                    // Each character is rendered twice. With BottomHalf false, the result is
                    // copied into the quad from (-1, 0) to (1, 1); with BottomHalf true, it goes
                    // into (-1, -1) to (1, 0), so the two passes fill the two halves of the
                    // portrait target.
                    BottomHalf = false;
                    Pip.DrawCommon(graphicsDevice, Pip.DrawUsage.Screenshot, null, this.FakeCharacter, null, null);
                    graphicsDevice.SetRenderTarget(this.Portraits[i].RenderTarget);
                    Pip._copyEffect.Tex.SetValue(Pip.PipRenderTarget);
                    Pip._copyEffect.Fade.SetValue(1f);
                    Pip._copyEffect.BilinearCopy.Apply();
                    GraphicsUtil.DrawQuad(graphicsDevice, new Vector2(-1f, 0f), new Vector2(1f, 1f));
                    BottomHalf = true;
                    Pip.DrawCommon(graphicsDevice, Pip.DrawUsage.Screenshot, null, this.FakeCharacter, null, null);
                    graphicsDevice.SetRenderTarget(this.Portraits[i].RenderTarget);
                    Pip._copyEffect.Tex.SetValue(Pip.PipRenderTarget);
                    Pip._copyEffect.Fade.SetValue(1f);
                    Pip._copyEffect.BilinearCopy.Apply();
                    GraphicsUtil.DrawQuad(graphicsDevice, new Vector2(-1f, -1f), new Vector2(1f, 0f));
                }
            }
            Pip._pipRenderTarget = pipRenderTarget;
            Pip._pipNormalAndMeshIdRT = pipNormalAndMeshIdRT;
            Pip._pipOutlineRT = pipOutlineRT;
            Pip._pipRenderTargetBindings = pipRenderTargetBindings;
            GC.Collect();
            // Leaves the back buffer bound for whatever draws next.
            graphicsDevice.SetRenderTarget(null);
        }
    }
}
