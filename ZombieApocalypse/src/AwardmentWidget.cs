/*
 * Builds and runs a widget that shows one awardment in one of three layouts: a bare icon tile, a
 * full entry with name, description and an optional progress bar, or an unlocked banner. Populate
 * turns the current awardment and layout into child widgets by reading the shared awardment table.
 * Update and Draw only act for the banner layout: they fade it in, hold it for a fixed time and
 * fade it out. IsFinished reports when that fade-out is complete.
 */
namespace ZombieApocalypse
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class AwardmentWidget : WidgetContainer
    {
        /// <summary>
        /// Icon is the compact tile and the only selectable layout. Full adds text and a metric
        /// bar. Unlocked is the timed, fading banner.
        /// </summary>
        public enum Type
        {
            Icon,
            Full,
            Unlocked
        }

        public AwardmentWidget.Type _type;
        /// <summary>
        /// Length of time the Unlocked banner stays before fading out, measured in accumulated
        /// GameImpl.FrameTime.
        /// </summary>
        private static float DisplayTime = 8f;
        /// <summary>
        /// Count is used as a "no awardment" value: Populate builds nothing while the field holds
        /// it.
        /// </summary>
        public Awardment _awardment = Awardment.Count;
        /// <summary>
        /// TimeDisplayed accumulates frame time and Transition is the 0 to 1 fade level. Only the
        /// Unlocked layout uses them.
        /// </summary>
        private float TimeDisplayed;
        private float Transition;
        public int SortOrder
        {
            get
            {
                return Awardments.Instance.AwardmentInfo[(int)this._awardment].SortOrder;
            }
        }
        public AwardmentWidget( Awardment awardment, AwardmentWidget.Type type )
        {
            this._type = type;
            this._awardment = awardment;
        }
        public void SetAwardment( Awardment awardment )
        {
            // Repopulates only when the value actually changes, so setting the same awardment
            // again keeps the existing children.
            if( this._awardment != awardment )
            {
                this._awardment = awardment;
                this.Populate();
            }
        }
        public override void Populate()
        {
            // Clears old children first so that repeated calls replace the layout instead of
            // stacking copies of it.
            this.DeleteAllChildren();
            if( this._awardment == Awardment.Count )
            {
                return;
            }
            float iconSize = 62 * GameImpl.Instance.OldCoordinateConverter;
            float border = ( this._type == AwardmentWidget.Type.Unlocked ) ? Widget.DefaultBorderWidth : Widget.DefaultSpacing;
            int index = (int)this._awardment;
            // The icon sheet is a grid of 64-pixel cells, 8 per row, and each icon is the 62x62
            // area inset by 1 pixel. Index 10, for example, gives column 2 and row 1, so the
            // source rectangle is (129, 65, 62, 62).
            WidgetImage icon = new WidgetImage( Awardments.Icons, new Vector2( iconSize, iconSize ), new Rectangle( index % 8 * 64 + 1, index / 8 * 64 + 1, 62, 62 ) );
            icon.LocalOffset = new Vector2( border, border );
            this.AddChild( icon );
            if( !Awardments.Instance.AwardmentInfo[index].Obtained )
            {
                // An awardment that is not yet obtained is drawn as a black silhouette.
                icon.Tint = Color.Black;
            }
            if( this._type == AwardmentWidget.Type.Icon )
            {
                // The icon layout stops here with no text, sized to the icon plus the border on
                // both sides.
                this.Size = icon.Size + new Vector2( border, border ) * 2f;
                this.Style = Widget.StyleType.Outline;
                return;
            }
            if( this._type == AwardmentWidget.Type.Unlocked )
            {
                // The banner width is fixed at 60% of the viewport width. The Full layout keeps
                // whatever Size.X was set before Populate, and the text wrap widths below are
                // derived from it.
                this.Size.X = ( float )Session.MainViewport.Width * 0.6f;
                this.Style = Widget.StyleType.Button;
            }
            WidgetText nameText = new WidgetText( GameImpl.Translate( Awardments.Instance.AwardmentInfo[index].NameHash ), Widget.StyleType.Default );
            nameText.ScaleFactor = 1.25f;
            nameText.LocalOffset = new Vector2( icon.Right() + Widget.DefaultSpacing, border );
            nameText.MaxWidth = this.Size.X - nameText.LocalOffset.X - border;
            this.AddChild( nameText );
            string description = GameImpl.Translate( Awardments.Instance.AwardmentInfo[index].DescHash );
            // The Unlocked banner always shows the generic unlocked text. Otherwise a secret
            // awardment hides its real description.
            if( this._type == AwardmentWidget.Type.Unlocked )
            {
                description = GameImpl.Translate( "HUD_AwardmentUnlocked" );
            }
            else if( Awardments.Instance.IsSecret( this._awardment ) )
            {
                description = GameImpl.Translate( "HUD_SecretAwardment" );
            }
            WidgetText descText = new WidgetText( description, Widget.StyleType.Default );
            descText.LocalOffset = new Vector2( icon.Right() + Widget.DefaultSpacing, nameText.Bottom() );
            descText.MaxWidth = this.Size.X - nameText.LocalOffset.X - border;
            this.AddChild( descText );
            // The height covers whichever is taller, the icon or the text column. The metric bar
            // and the bottom border are added to it afterwards.
            this.Size.Y = Math.Max( icon.Bottom(), descText.Bottom() );
            if( this._type == AwardmentWidget.Type.Full && Awardments.Instance.HasMetric( this._awardment ) )
            {
                MetricBarWidget metricBar = new MetricBarWidget( Awardments.Instance.GetMetricFraction( this._awardment ), descText.MaxWidth );
                metricBar.LocalOffset = new Vector2( descText.Left(), descText.Bottom() + Widget.DefaultSpacing );
                this.AddChild( metricBar );
                this.Size.Y = Math.Max( this.Size.Y, metricBar.Bottom() );
            }
            this.Size.Y += border;
        }
        public override void Update()
        {
            base.Update();
            if( this._type == AwardmentWidget.Type.Unlocked )
            {
                // Transition moves by FrameTime/0.25 per update, so a full fade takes 0.25 of the
                // same units as DisplayTime. It rises while TimeDisplayed is below DisplayTime,
                // then falls, and is clamped to the range 0 to 1.
                this.Transition = MathHelper.Clamp( this.Transition + ( ( this.TimeDisplayed < AwardmentWidget.DisplayTime ) ? 1f : -1f ) * ( GameImpl.FrameTime / 0.25f ), 0f, 1f );
                this.TimeDisplayed += GameImpl.FrameTime;
            }
        }
        public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
        {
            if( this._type == AwardmentWidget.Type.Unlocked )
            {
                // Scaling the tint by Transition fades the whole banner and all of its children
                // together.
                tint *= this.Transition;
            }
            base.Draw( spriteBatch, offset, tint );
        }
        public override bool IsSelectable()
        {
            return this._type == AwardmentWidget.Type.Icon;
        }
        public bool IsFinished()
        {
            // True only once the banner has outlived DisplayTime and has faded all the way to
            // zero. Before that, the caller should keep updating and drawing it.
            return this._type == AwardmentWidget.Type.Unlocked && this.TimeDisplayed >= AwardmentWidget.DisplayTime && this.Transition == 0f;
        }
    }
}
