using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The icon of an input function's button or key with a caption beside it, as shown in the
	/// prompt bars. A flashing prompt pulses.
	/// </summary>
	public class ButtonPromptWidget : WidgetContainer
	{
		public bool Flash;

		readonly WidgetButtonIcon _icon;
		WidgetText _text;
		string _caption;

		public ButtonPromptWidget(string caption, InputFunction inputFunction)
		{
			this._icon = new WidgetButtonIcon(inputFunction);
			this.AddChild(this._icon);
			this.SetCaption(caption);
		}

		public string GetCaption()
		{
			return this._caption;
		}

		public void SetCaption(string caption)
		{
			this._caption = caption;
			if (this._text != null) {
				this.DeleteChild(this._text);
			}
			this._text = new WidgetText(caption, Widget.StyleType.Default);
			this.AddChild(this._text);
			this.Layout();
		}

		public void SetInputFunction(InputFunction inputFunction)
		{
			this._icon.SetInputFunction(inputFunction);
		}

		void Layout()
		{
			float height = Math.Max(this._icon.Size.Y, this._text.Size.Y);
			this._icon.LocalOffset = new Vector2(0f, (height - this._icon.Size.Y) * 0.5f);
			this._text.LocalOffset = new Vector2(this._icon.Size.X + Widget.SmallSpacing, (height - this._text.Size.Y) * 0.5f);
			this.Size = new Vector2(this._text.Right(), height);
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			if (this.Flash) {
				// Pulses between full and a third of the brightness twice a second.
				float pulse = (float)Math.Cos(GameImpl.Instance.Time.TotalSeconds * Math.PI * 4.0) * 0.33f + 0.67f;
				tint = MathUtil.Modulate(tint, new Color(pulse, pulse, pulse, 1f));
			}
			if (this.Darken) {
				tint = MathUtil.Modulate(tint, Color.Gray);
			}
			base.Draw(spriteBatch, offset, tint);
		}
	}
}
