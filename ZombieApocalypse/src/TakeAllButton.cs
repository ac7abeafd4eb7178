/*
 * A take-all icon. Clicking it calls TakeAll on the current info page. It is not drawn while a
 * gamepad is the active input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class TakeAllButton : ClickableIcon
    {
        public TakeAllButton(Vector2 size) :
            base(Widget.TakeAllIcon, size, new Rectangle(0, 0, 128, 128), new Rectangle(0, 128, 128, 128), new Rectangle(0, 256, 128, 128), Hud.Instance.ButtonPromptBar.BtnPromptTakeAll)
        {
        }

        protected override void OnClicked()
        {
            // Requires the current page to be a TakePage; for any other page the as-cast gives
            // null.
            TakePage page = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as TakePage;
            page.TakeAll();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            if (Input.Instance.IsUsingPad)
            {
                return;
            }
            base.Draw(spriteBatch, offset, tint);
        }
    }
}
