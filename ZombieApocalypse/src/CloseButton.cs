/*
 * A close icon for info pages. Clicking it calls Back on the current page of the current info
 * file. It draws nothing while a gamepad is the active input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class CloseButton : ClickableIcon
    {
        public CloseButton(Vector2 size) :
            base(Widget.CloseIcon, size, new Rectangle(0, 0, 128, 128), new Rectangle(0, 128, 128, 128), new Rectangle(0, 256, 128, 128), Hud.Instance.ButtonPromptBar.BtnPromptClose)
        {
        }

        protected override void OnClicked()
        {
            Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage().Back();           
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            // Pad users see no icon; only mouse users can click it.
            if (Input.Instance.IsUsingPad)
            {
                return;
            }
            base.Draw(spriteBatch, offset, tint);
        }
    }
}
