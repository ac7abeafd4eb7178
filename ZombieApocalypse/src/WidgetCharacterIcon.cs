/*
 * Image widget for a model object's icon that fetches the icon again on every draw, so icon
 * changes show without rebuilding the widget, and skips drawing while the icon is null.
 */
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class WidgetCharacterIcon : WidgetImage
    {
        private BasicModelObject _object;

        public WidgetCharacterIcon(BasicModelObject obj, Vector2 size) : base(obj.GetIcon(), size)
        {
            _object = obj;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            Image = _object.GetIcon();
            if (Image == null)
            {
                return;
            }
            base.Draw(spriteBatch, offset, tint);
        }
    }
}
