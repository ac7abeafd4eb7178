/*
 * An info page that hosts the minimap's full-size map. Activation and repopulation set the big map
 * up for the page's inset viewport, input goes to the map before the base page, and drawing
 * interrupts the sprite batch to render the map into its own clipped viewport before resuming the
 * batch and outlining the area.
 */
using System;
using System.Linq;
using System.Text;
using Color = Microsoft.Xna.Framework.Color;
using GraphicsDevice = Microsoft.Xna.Framework.Graphics.GraphicsDevice;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState;
using SpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;
using SpriteSortMode = Microsoft.Xna.Framework.Graphics.SpriteSortMode;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace ZombieApocalypse
{
	class MapPage : InfoPage
	{
		public override void BuildDisplayName(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(INFOPAGE_Map));
		}

		public MapPage()
		{ }
		public override void Activate()
		{
			base.Activate();
			Hud.Instance.Minimap.InitBigMap(GetViewport());
		}
		public override void Deactivate()
		{
			Hud.Instance.Minimap.OnExitMapPage();
			base.Deactivate();
		}
		public override void Populate()
		{
			// Size is recalculated before the viewport is derived from GlobalRect.
			CalcSize();
			Hud.Instance.Minimap.InitBigMap(GetViewport());
		}
		public override bool HandleInput(Input input)
		{
			if (Hud.Instance.Minimap.HandleBigMapInput(input, GetViewport()))
				return true;

			return base.HandleInput(input);
		}
		public override bool CanViewHere()
		{
			return true;
		}
		public Viewport GetViewport()
		{
			// Insets the page by 20 pixels on every side and rounds the height down to an even
			// number: an 800x601 rect at the origin becomes 760x560 at 20,20.
			Rectangle rect = GlobalRect;
			rect.X += 20;
			rect.Y += 20;
			rect.Width -= 40;
			rect.Height -= 40;
			if (rect.Height % 2 == 1)
				rect.Height -= 1;
			return new Viewport(rect);
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			base.Draw(spriteBatch, offset, tint);

			Hud.Instance.Minimap.GatherForBigMap();

			GraphicsDevice device = GameImpl.Instance.GraphicsDevice;
			Viewport oldViewport = device.Viewport;
			Viewport vp = GetViewport();
			vp.Y += (int)offset.Y;
			// Trims the height so the viewport's bottom edge stays within the current device
			// viewport.
			vp.Height -= Math.Max(0, vp.Bounds.Bottom - oldViewport.Height);

			// Returns before End, so the sprite batch stays open in this case too.
			if (vp.Height <= 0)
				return;

			spriteBatch.End();
			device.Viewport = vp;
			Hud.Instance.Minimap.DrawBigMap(device, vp);
			device.Viewport = oldViewport;

			spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap, null, Widget.ScissorEnabled);
			DrawRectOutline(spriteBatch, vp.Bounds, Color.White);
		}

		public new static Type Type = Type.GetType("ZombieApocalypse.MapPage");

		private static int INFOPAGE_Map = CoreLib.StringUtil.JenkinsHash("INFOPAGE_Map");
	}
}
