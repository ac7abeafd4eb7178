using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A piece of text, wrapped at MaxWidth, inside Border. Its Size follows the text and the
	/// settings, and is recalculated whenever a setting that changes it is assigned. With centre
	/// or right justification and a MaxWidth, the widget is MaxWidth wide and the text is aligned
	/// inside it. The text is a string or a StringBuilder that the owner may change; CalcSize
	/// refits it.
	/// </summary>
	public class WidgetText : Widget
	{
		readonly string _text;
		readonly StringBuilder _textBuilder;
		Vector2 _border;
		float _maxWidth = float.MaxValue;
		float _scaleFactor = 1f;
		GameStringUtil.Justify _justify = GameStringUtil.Justify.Left;

		public bool Selectable;
		public Color TextCol = Color.White;

		public WidgetText(string text, Widget.StyleType style)
		{
			this._text = text ?? "";
			this.Style = style;
			this.CalcSize();
		}

		public WidgetText(StringBuilder text, Widget.StyleType style)
		{
			this._textBuilder = text;
			this.Style = style;
			this.CalcSize();
		}

		/// <summary>
		/// Reuses the widget showing the same text in that style from the children that a
		/// page had before it was populated again, so that its selection stays; else makes one.
		/// </summary>
		public static WidgetText CreateOrRefresh(Widget[] oldChildren, string text, Widget.StyleType style)
		{
			if (oldChildren != null) {
				foreach (Widget child in oldChildren) {
					WidgetText old = child as WidgetText;
					if (old != null && old._text == text && old.Style == style) {
						old.CalcSize();
						return old;
					}
				}
			}
			return new WidgetText(text, style);
		}

		public Vector2 Border
		{
			get { return this._border; }
			set { this._border = value; this.CalcSize(); }
		}

		public float MaxWidth
		{
			get { return this._maxWidth; }
			set { this._maxWidth = value; this.CalcSize(); }
		}

		public float ScaleFactor
		{
			get { return this._scaleFactor; }
			set { this._scaleFactor = value; this.CalcSize(); }
		}

		public GameStringUtil.Justify Justify
		{
			get { return this._justify; }
			set { this._justify = value; this.CalcSize(); }
		}

		float Scale
		{
			get { return GameImpl.MiramonteDefaultScale * this._scaleFactor; }
		}

		float TextMaxWidth
		{
			get { return (this._maxWidth == float.MaxValue) ? float.MaxValue : Math.Max(0f, this._maxWidth - this._border.X * 2f); }
		}

		public void CalcSize()
		{
			SpriteFont font = GameImpl.Instance.Miramonte;
			Vector2 textSize = (this._textBuilder != null) ? font.MeasureString(this._textBuilder, this.TextMaxWidth, this.Scale) : font.MeasureString(this._text, this.TextMaxWidth, this.Scale);
			// An empty text still takes a line's height.
			textSize.Y = Math.Max(textSize.Y, font.LineSpacing * this.Scale);
			if (this._justify != GameStringUtil.Justify.Left && this._maxWidth != float.MaxValue) {
				textSize.X = this.TextMaxWidth;
			}
			this.Size = textSize + this._border * 2f;
		}

		public override bool IsSelectable()
		{
			return this.Selectable;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			base.Draw(spriteBatch, offset, tint);

			Vector2 pos = offset + this.LocalOffset + this._border;
			switch (this._justify) {
				case GameStringUtil.Justify.Centre:
					pos.X += (this.Size.X - this._border.X * 2f) * 0.5f;
					break;
				case GameStringUtil.Justify.Right:
					pos.X += this.Size.X - this._border.X * 2f;
					break;
			}
			Color col = MathUtil.Modulate(this.Darken ? Color.Gray : this.TextCol, tint);
			SpriteFont font = GameImpl.Instance.Miramonte;
			if (this._textBuilder != null) {
				spriteBatch.DrawString(font, this._textBuilder, this.TextMaxWidth, pos, col, this._justify, 1f, this.Scale);
			} else {
				spriteBatch.DrawString(font, this._text, this.TextMaxWidth, pos, col, this._justify, 1f, this.Scale);
			}
		}
	}
}
