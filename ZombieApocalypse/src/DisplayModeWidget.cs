/*
 * A selectable row shows one display mode as "WidthxHeight" text, with a tick image when that mode
 * matches the current viewport size. Populate deletes and rebuilds its children each time, and it
 * sets the row height to the text height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
	public class DisplayModeWidget : WidgetContainer
	{
		public DisplayMode DisplayMode;

		public DisplayModeWidget(DisplayMode displayMode)
		{
			DisplayMode = displayMode;
		}

		public override void Populate()
		{
			DeleteAllChildren();

			string modeStr = DisplayMode.Width.ToString() + "x" + DisplayMode.Height.ToString();

			WidgetText text = new WidgetText(modeStr, Widget.StyleType.Default);
			text.LocalOffset = new Vector2(DefaultSpacing, 0);
			AddChild(text);

			if (IsCurrentDisplaySize())
			{
				// The tick is a square whose side equals the text height, placed one spacing to
				// the right of the text.
				WidgetImage tick = new WidgetImage(Widget.Tick, new Vector2(text.Size.Y, text.Size.Y));
				tick.LocalOffset = new Vector2(text.Right() + DefaultSpacing, 0);
				AddChild(tick);
			}

			Size.Y = text.Size.Y;
		}

		public bool IsCurrentDisplaySize()
		{
			// Only width and height are compared, so modes that differ in any other property both
			// match.
			return (DisplayMode.Width == GameImpl.Instance.GraphicsDevice.Viewport.Width &&
					DisplayMode.Height == GameImpl.Instance.GraphicsDevice.Viewport.Height);
		}

		public override bool IsSelectable()
		{
			return true;
		}
	}
}
