/*
 * One of the gallery's character panels, holding a pre-rendered character image, a four-vertex
 * panel outline and a slide-in transition. Update moves Transition toward 0 or 1. For the first
 * gallery portrait only, it also plays the whoosh and landing sounds and shakes the screen when
 * the panel lands. Draw feeds the panel shape, colours and a source rectangle into the shared
 * portrait effect. It then draws the panel's bounding rectangle slid back along Dir by the part of
 * the transition still left.
 */
namespace ZombieApocalypse
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class Portrait
    {
        public string UniqueID;
        public RenderTarget2D RenderTarget;
        public Color PanelCol;
        private static float ScreenShakeAngle = MathHelper.ToRadians(2f);
        private static float ScreenShakeVel = 100f;
        private static float ScaleHeightOffset = 200f;
        public Vector2[] PanelVerts = new Vector2[4];
        public Vector2[] PanelVertsConverted = new Vector2[4];
        public Vector2 Dir;
        public bool CentreOnScreen;
        public bool TransitioningIn;
        public float Transition;
        public static bool Chiaroscuro = false;
        public static bool Shadow = false;

        public void SetupRenderTarget()
        {
            GraphicsDevice graphicsDevice = GameImpl.Instance.GraphicsDevice;
            int portraitWidth = Session._mainViewRenderTarget.Width / 2;
            int portraitHeight = Session._mainViewRenderTarget.Height;
            // Half the main view's width and its full height. PreserveContents keeps the half
            // drawn first when GeneratePortraits sets this target again for the second half.
            this.RenderTarget = new RenderTarget2D(graphicsDevice, portraitWidth, portraitHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        public void Update()
        {
            // Fires at the start of a transition in either direction, and only for the first
            // gallery portrait, so the three panels give one sound.
            if ((this.TransitioningIn && (this.Transition == 0f)) || (!this.TransitioningIn && (this.Transition == 1f)))
            {
                if (this == PortraitGallery.Instance.Portraits[0])
                {
                    SoundManager.PlayMenuSound(SoundManager.WhooshSound, 0.5f);
                }
            }
            float lastTransition = this.Transition;
            // Moves by FrameTime/0.25 per update and is clamped to 0..1. With FrameTime 1/60, each
            // step is about 0.067, so a full slide takes 15 updates.
            this.Transition = MathHelper.Clamp(this.Transition + (this.TransitioningIn ? 1f : -1f) * GameImpl.FrameTime / 0.25f, 0f, 1f);
            // Only the update that crosses into 1 counts as landing, so the shake and thud happen
            // once per slide-in.
            if (((this.Transition >= 1f) && (lastTransition < 1f)) && (this == PortraitGallery.Instance.Portraits[0]))
            {
                Vector2 avg;
                Vector2 extent;
                this.GetAabb(out avg, out extent);
                // offset points from the panel centre to (640, 360), and amount is Dir's share
                // along it times ScreenShakeVel. A panel centred at (320, 360) with Dir (1, 0)
                // gives amount 100. The tilt grows with the distance as a fraction of 640.
                Vector2 offset = new Vector2(640f, 360f) - avg;
                Vector2 dir = MathUtil.SafeNormalize(offset, this.Dir);
                float amount = Vector2.Dot(dir, this.Dir) * ScreenShakeVel;
                float angle = (Vector2.Dot(MathUtil.RightNormal(dir), this.Dir) * ScreenShakeAngle) * (offset.Length() / 640f);
                GameImpl.Instance.ScreenShake(angle, this.Dir * amount);
                SoundManager.PlayMenuSound(SoundManager.ThudSound);
            }
        }

        /// <summary>
        /// Bounding box of PanelVerts: the centre is the midpoint of the min and max corners, and
        /// the extents are half their span. For example, x 0..400 and y 0..720 give centre (200,
        /// 360) and extents (200, 360).
        /// </summary>
        private void GetAabb(out Vector2 centre, out Vector2 extents)
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            for (int n = 0; n < this.PanelVerts.Length; n++)
            {
                min = Vector2.Min(min, this.PanelVerts[n]);
                max = Vector2.Max(max, this.PanelVerts[n]);
            }
            centre = MathUtil.Lerp(min, max, 0.5f);
            extents = (max - min) * 0.5f;
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
            GameImpl GM = GameImpl.Instance;
            // Top and bottom are swapped so that y grows downward from the top-left in pixels.
            Matrix proj = Matrix.CreateOrthographicOffCenter(0f, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, 0f, 0f, 1f);
            PortraitGallery.Instance._portraitEffect.Proj.SetValue(proj);
            if (Chiaroscuro)
            {
                PortraitGallery.Instance._portraitEffect.PanelColTop.SetValue(new Microsoft.Xna.Framework.Color(0, 57, 69).ToVector4());
                PortraitGallery.Instance._portraitEffect.PanelColBottom.SetValue(new Microsoft.Xna.Framework.Color(0xf7, 0x8e, 0x56).ToVector4());
            }
            else
            {
                PortraitGallery.Instance._portraitEffect.PanelColTop.SetValue(this.PanelCol.ToVector4());
                PortraitGallery.Instance._portraitEffect.PanelColBottom.SetValue(this.PanelCol.ToVector4());
            }
            graphicsDevice.DepthStencilState = DepthStencilState.None;
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            Vector2 avg;
            Vector2 extent;
            this.GetAabb(out avg, out extent);
            float height = 720f;
            // The source rectangle is 720 tall with the render target's aspect, centred on the
            // panel or, when CentreOnScreen is set, on x 640. A 640x720 target on a panel centred
            // at x 200 gives width 640 and srcX -120.
            float width = (height * this.RenderTarget.Width) / this.RenderTarget.Height;
            float srcX = (this.CentreOnScreen ? 640f : avg.X) - (width * 0.5f);
            float srcY = 0f;
            CharacterData charData = PortraitGallery.Instance.CharactersDatabase.FindCharacterData(this.UniqueID);
            if (charData != null)
            {
                // Smaller characters shift the rectangle down: Scale 0.9 adds 200 * 0.1 = 20 to
                // srcY.
                srcY += ScaleHeightOffset * (1f - charData.Appearance.Scale);
            }
            for (int n = 0; n < this.PanelVertsConverted.Length; n++)
            {
                this.PanelVertsConverted[n] = GM.ConvertOldScreenPos(this.PanelVerts[n]);
            }
            PortraitGallery.Instance._portraitEffect.PanelVerts.SetValue(this.PanelVertsConverted);
            PortraitGallery.Instance._portraitEffect.CharacterRect.SetValue(MathUtil.Floor(new Vector4(srcX, srcY, width, height) * GM.OldCoordinateConverter));
            PortraitGallery.Instance._portraitEffect.ScreenSize.SetValue(GM.GetScreenSize());
            if (this.UniqueID == null)
            {
                // A portrait with no character uses NoTexPass and never binds its render target.
                PortraitGallery.Instance._portraitEffect.NoTexPass.Apply();
            }
            else
            {
                PortraitGallery.Instance._portraitEffect.Tex.SetValue(this.RenderTarget);
                PortraitGallery.Instance._portraitEffect.TexPass.Apply();
            }
            // At Transition 0, the rectangle is pushed back against Dir by twice its half-width
            // horizontally and by 760 vertically. At 1, it sits in place.
            Vector2 offset = -this.Dir * new Vector2(extent.X * 2f, 760f) * (1f - this.Transition);
            Vector2 avBottom = MathUtil.Floor(GM.ConvertOldScreenPos((avg - extent) + offset));
            Vector2 bvBottom = MathUtil.Floor(GM.ConvertOldScreenPos((avg + extent) + offset));
            Vector2 atTop = MathUtil.Floor(GM.ConvertOldScreenPos(avg - extent));
            Vector2 btTop = MathUtil.Floor(GM.ConvertOldScreenPos(avg + extent));
            GraphicsUtil.DrawQuad(graphicsDevice, avBottom, new Vector2(bvBottom.X, avBottom.Y), bvBottom, new Vector2(avBottom.X, bvBottom.Y), atTop, new Vector2(btTop.X, atTop.Y), btTop, new Vector2(atTop.X, btTop.Y));
        }
    }
}
