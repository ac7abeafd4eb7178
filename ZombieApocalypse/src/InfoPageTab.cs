using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// One tab of an info file's tab bar, named after its page. Clicking it shows that page.
	/// </summary>
	public class InfoPageTab : WidgetText
	{
		readonly int _index;

		public InfoPageTab(StringBuilder displayName, int index)
			: base(displayName, Widget.StyleType.Tab)
		{
			this._index = index;
		}

		public override bool HandleInput(Input input)
		{
			if (!input.IsUsingPad && input.IsJustPressed(InputFunction.Menu_Click, false) && this.GlobalRect.Contains(input.CursorPos)) {
				InfoFile file = this.Parent.Parent as InfoFile;
				if (file != null) {
					input.Capture(InputFunction.Menu_Click, Input.Captured.ThisFrame);
					SoundManager.PlayMenuSound(SoundManager.TabSound, 0.5f);
					file.SetPage(this._index);
					return true;
				}
			}
			return false;
		}
	}
}
