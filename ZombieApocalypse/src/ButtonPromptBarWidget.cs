using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A row of button prompts, laid out left to right in the order they are added.
	/// </summary>
	public class ButtonPromptBarWidget : WidgetContainer
	{
		/// <summary>
		/// A disabled prompt is shown darkened.
		/// </summary>
		public void AddBtnPrompt(ButtonPromptWidget prompt, bool disabled = false)
		{
			prompt.Darken = disabled;
			float x = (this.GetNumChildren() > 0) ? this.Size.X + Widget.DefaultSpacing * 2f : 0f;
			prompt.LocalOffset = new Vector2(x, 0f);
			this.AddChild(prompt);
			this.Size = new Vector2(x + prompt.Size.X, Math.Max(this.Size.Y, prompt.Size.Y));
			// Prompts of different heights share one centre line.
			foreach (Widget child in this.Children) {
				child.LocalOffset.Y = (this.Size.Y - child.Size.Y) * 0.5f;
			}
		}

		public void ClearBtnPrompts()
		{
			this.DeleteAllChildren();
			this.Size = Vector2.Zero;
		}
	}
}
