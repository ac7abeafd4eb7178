/*
 * A horizontal slider widget that stores no value itself but reads and writes one through
 * delegates supplied by the caller. A click inside its rectangle turns the cursor's horizontal
 * position into a value between Min and Max and passes it to SetAmount. Each draw reads GetAmount
 * to fill a bar. A handle child is created in either constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	public class SliderBar : WidgetContainer
	{
		private SliderHandle _sliderHandle;
		public float Min;
		private float _max;

		public float Max {
			get {
				// When GetMax is set by the second constructor, the maximum is fetched on every
				// read, so it can change at runtime; otherwise the fixed value is used.
				return GetMax == null ? _max : GetMax();
			}
		}



		public SetAmountFunc SetAmount;
		public GetAmountFunc GetAmount;
		public GetAmountFunc GetMax;

		public delegate void SetAmountFunc(float amount);
		public delegate float GetAmountFunc();

		// Constructor
		public SliderBar (float length, float height, float min, float max, SetAmountFunc setAmount, GetAmountFunc getAmount):base()
		{
			Size.X = length;
			Size.Y = height;
			Min = min;
			_max = max;
			SetAmount = setAmount;
			GetAmount = getAmount;

			// Subwidgets
			_sliderHandle = new SliderHandle(new Vector2(Size.Y * 0.5f, Size.Y), Size.X);
			AddChild(_sliderHandle);
		}

		public SliderBar (float length, float height, float min, GetAmountFunc getMax, SetAmountFunc setAmount, GetAmountFunc getAmount):base()
		{
			Size.X = length;
			Size.Y = height;
			Min = min;
			SetAmount = setAmount;
			GetAmount = getAmount;
			GetMax = getMax;

			// Subwidgets
			_sliderHandle = new SliderHandle(new Vector2(Size.Y * 0.5f, Size.Y), Size.X);
			AddChild(_sliderHandle);
		}

		public override bool HandleInput (Input input)
		{
			// Children such as the handle get the input first, and if one consumes it the bar does
			// not.
			if (base.HandleInput (input))
				return true;

			if (MathUtil.Contains(GlobalRect, input.CursorPos) && input.IsJustPressed (InputFunction.Menu_Click))
			{
				// The share of the width left of the cursor is clamped to 0..1 and then
				// interpolated. With Min 0, Max 10 and width 200, a click 50 px in sets 2.5.
				SetAmount(MathHelper.Lerp(Min, Max, MathHelper.Clamp((input.CursorPosX - GlobalRect.X) / Size.X, 0.0f, 1.0f)));
				return true;
			}
			else
				return false;
		}

		public override void Draw (SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			var drawLocation = offset + LocalOffset + new Vector2(0, Size.Y * 0.5f - GameImpl.Instance.OldCoordinateConverter * 4.0f);
			// The fill fraction reverses the click mapping, so an amount of 2.5 in the range 0..10
			// fills a quarter of the bar.
			Hud.DrawHealthBarWithBackground(spriteBatch, ref drawLocation, 0, (GetAmount()-Min)/(Max-Min), (int)Size.X,
																		  Color.White, tint, rounded: true);
			
			// The base draw comes after the bar, so child widgets are drawn over it.
			base.Draw (spriteBatch, offset, tint);
		}
	}
}
