/*
 * A clickable arrow for the session's inventory sort order. The order at construction picks the
 * 64-px column of the SortOrderArrow sheet and the button prompt.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZombieApocalypse;
using GameAudioImpl = Microsoft.Xna.Framework.Audio;
using GameStorageImpl = System.IO.IsolatedStorage;

namespace ZombieApocalypse
{
    public class SortOrderIcon : ClickableIcon
    {
        public SortOrderIcon(Vector2 size)
            : base(Widget.SortOrderArrow, size, 
            new Rectangle((int)Session.Instance.InventorySortOrder * 64, 0, 64, 64),
            new Rectangle((int)Session.Instance.InventorySortOrder * 64, 64, 64, 64),
            new Rectangle((int)Session.Instance.InventorySortOrder * 64, 128, 64, 64), 
            Session.Instance.InventorySortOrder == 0 ? Hud.Instance.ButtonPromptBar.BtnPromptSortAscending : Hud.Instance.ButtonPromptBar.BtnPromptSortDescending)
        {
        }

        protected override void OnClicked()
        {
            // Flips the order: 0 becomes Descending, and any other value becomes Ascending.
            Session.Instance.SetSortOrder(Session.Instance.InventorySortOrder == 0 ? SortOrder.Descending : SortOrder.Ascending);
        }

    }
}
