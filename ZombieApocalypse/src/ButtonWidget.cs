using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A button with the icon of its input function and a caption. Pressing that input, or
	/// clicking the button with the mouse, calls OnClicked unless the button is disabled.
	/// </summary>
	public class ButtonWidget : WidgetContainer
	{
		public delegate void OnClicked();

		public bool Disabled;

		readonly InputFunction _inputFunction;
		readonly OnClicked _onClicked;
		protected readonly WidgetButtonIcon _icon;
		protected readonly WidgetText _text;

		/// <summary>
		/// A width above zero is the most the button may take; the caption wraps to fit.
		/// </summary>
		public ButtonWidget(string caption, InputFunction inputFunction, ButtonWidget.OnClicked onClicked, float width = 0)
		{
			this._inputFunction = inputFunction;
			this._onClicked = onClicked;
			this.Style = Widget.StyleType.Button;

			float border = Widget.DefaultBorderWidth;
			this._icon = new WidgetButtonIcon(inputFunction);
			this._text = new WidgetText(caption, Widget.StyleType.Default);
			if (width > 0) {
				this._text.MaxWidth = Math.Max(0f, width - this._icon.Size.X - Widget.SmallSpacing - border * 2f);
			}
			float height = Math.Max(this._icon.Size.Y, this._text.Size.Y);
			this._icon.LocalOffset = new Vector2(border, border + (height - this._icon.Size.Y) * 0.5f);
			this._text.LocalOffset = new Vector2(this._icon.Right() + Widget.SmallSpacing, border + (height - this._text.Size.Y) * 0.5f);
			this.AddChild(this._icon);
			this.AddChild(this._text);
			this.Size = new Vector2(this._text.Right() + border, height + border * 2f);
		}

		public override bool IsSelectable()
		{
			return true;
		}

		public override bool HandleInput(Input input)
		{
			if (this.Disabled) {
				return false;
			}
			bool clicked = !input.IsUsingPad && input.IsJustPressed(InputFunction.Menu_Click, false) && this.GlobalRect.Contains(input.CursorPos);
			if (clicked || input.IsJustPressed(this._inputFunction, false)) {
				input.Capture(clicked ? InputFunction.Menu_Click : this._inputFunction, Input.Captured.ThisFrame);
				SoundManager.PlayMenuSound(SoundManager.SelectSound);
				this._onClicked();
				return true;
			}
			return false;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			this.Darken = this.Disabled;
			this._icon.Darken = this.Disabled;
			this._text.Darken = this.Disabled;
			base.Draw(spriteBatch, offset, tint);
		}
	}
}
