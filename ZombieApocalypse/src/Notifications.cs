/*
 * Builds the HUD pop-ups for quests, characters, roaming hunter groups and item pickups, each a
 * widget container laid out once in its constructor with sizes scaled by OldCoordinateConverter.
 * The quest, character and hunter types derive from Notification and pick their behaviour by
 * comparing the title hash with Jenkins hashes of translation keys. When a new notification is
 * added, existing ones can dismiss themselves or the newcomer through OnNotificationAdded.
 * CopyImpl rebuilds an equivalent instance from the stored fields. EquipmentNotification stands
 * alone: it times its own display, fades in and out, and reports completion through IsFinished.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoreLib;
using System;
using System.Text;

namespace ZombieApocalypse {
    /// <summary>
    /// A notification about one ActiveQuest. The title hash decides whether it behaves as a new,
    /// completed or failed quest message.
    /// </summary>
    public class QuestNotification : Notification {
        public ActiveQuest Quest;
        /// <summary>
        /// Makes the autosave in Update fire at most once. CopyImpl copies it, so a copy never
        /// saves again.
        /// </summary>
        bool AutosaveTriggered = false;

        /// <summary>
        /// Used for new and completed quests. The body is a QuestAndGroupWidget 48 scaled units
        /// narrower than CalcWidth, and the HUD_ViewQuests prompt opens QuestPage.
        /// </summary>
        QuestNotification( int titleHash, ActiveQuest quest ) :
            base( titleHash, HUD_ViewQuests, typeof( QuestPage ), new QuestAndGroupWidget( quest, CalcWidth() - 48*GameImpl.Instance.OldCoordinateConverter ) ) {
                Quest = quest;
        }
        /// <summary>
        /// Used only by QuestFailed. It has no prompt or info page and uses caller-built contents.
        /// </summary>
        QuestNotification( int titleHash, ActiveQuest quest, Widget contents ) :
            // The width of this notification has been calculated to faithfully match the width of the buttons with extra border. 
            base(titleHash, 0, null, contents, CalcWidth()-128*GameImpl.Instance.OldCoordinateConverter, false) {
                Quest = quest;
        }

        public static QuestNotification NewQuest( ActiveQuest quest ) {
            return new QuestNotification( HUD_NewQuest, quest );
        }

        public static QuestNotification QuestCompleted( ActiveQuest quest ) {
            return new QuestNotification( HUD_QuestCompleted, quest );
        }

        /// <summary>
        /// These hashes are translation keys and are also compared with _titleHash to select
        /// behaviour.
        /// </summary>
        public static int HUD_NewQuest = StringUtil.JenkinsHash( "HUD_NewQuest" );
        public static int HUD_QuestCompleted = StringUtil.JenkinsHash( "HUD_QuestCompleted" );
        public static int HUD_QuestFailed = StringUtil.JenkinsHash( "HUD_QuestFailed" );
        public static int HUD_ViewQuests = StringUtil.JenkinsHash( "HUD_ViewQuests" );

        /// <summary>
        /// Stacks the quest widget above a centred row of buttons, sizes the container to fit, then
        /// centres the whole notification in the main viewport.
        /// </summary>
        public static QuestNotification QuestFailed( ActiveQuest quest ) {

            // The container is 176 scaled units narrower than CalcWidth, which is 48 units inside
            // the 128-unit inset notification width.
            var contentsContainer = new WidgetContainer( new Vector2( CalcWidth() - 176 * GameImpl.Instance.OldCoordinateConverter, 0 ) );

            // A running vertical cursor that ends up as the container height.
            float y = 0;
            
            QuestAndGroupWidget questAndGroup = new QuestAndGroupWidget( quest, contentsContainer.Size.X );
            contentsContainer.AddChild( questAndGroup );

            y += questAndGroup.Size.Y + WidgetContainer.DefaultBorderWidth;

            float buttonSpacing = 64 * GameImpl.Instance.OldCoordinateConverter;
            // The two buttons share the width left after one gap. A container 800 wide with a
            // converter of 1 gives a spacing of 64 and buttons of 368 each.
            float buttonWidth = ( contentsContainer.Size.X - buttonSpacing ) / 2.0f;

            float totalButtonWidth = 0;

            ButtonWidget loadButton = null;
            // The load button is only offered when a save exists. Otherwise the continue button is
            // centred alone.
            if ( GameImpl.Instance.HasAnySaveGames ) {
                loadButton = new ButtonWidget( GameImpl.Translate( HUD_LoadLatestSavegame ), InputFunction.Menu_MainAction, Hud.Instance.NotificationManager.OnLoadLatestSave, buttonWidth );
                // The total includes the gap that follows the load button, so centring accounts
                // for it.
                totalButtonWidth += loadButton.Size.X + ( 64 * GameImpl.Instance.OldCoordinateConverter );
            }

            ButtonWidget continueButton = new ButtonWidget( GameImpl.Translate( HUD_ContinueAnyway ), InputFunction.Menu_Back, Hud.Instance.NotificationManager.OnContinueAnyway, buttonWidth );
            totalButtonWidth += continueButton.Size.X;

            // Centres the row. With 368-wide buttons and a 64 gap in 800, the offset is 0. With
            // the continue button alone it is 400 - 184 = 216.
            float buttonOffset = ( contentsContainer.Size.X * 0.5f ) - ( totalButtonWidth * 0.5f );
            if ( loadButton != null ) {
                loadButton.LocalOffset = new Vector2( buttonOffset, y );
                buttonOffset += loadButton.Size.X + buttonSpacing;
                contentsContainer.AddChild( loadButton );
            }

            continueButton.LocalOffset = new Vector2( buttonOffset, y );
            buttonOffset += continueButton.Size.X;
            contentsContainer.AddChild( continueButton );

            // The row takes the height of the taller button, then adds a border.
            y += Math.Max( loadButton != null ? loadButton.Size.Y : 0, continueButton.Size.Y ) + WidgetContainer.DefaultBorderWidth;

            // The height is assigned only after layout, because it depends on the measured
            // widgets.
            contentsContainer.Size.Y = y;

            var notif = new QuestNotification( HUD_QuestFailed, quest, contentsContainer );
            // Uses notif.Size, which is known only after the base constructor has built the
            // notification.
            notif.LocalOffset = new Vector2( ( Session.MainViewport.Width * 0.5f ) - ( notif.Size.X * 0.5f ), ( Session.MainViewport.Height * 0.5f ) - ( notif.Size.Y * 0.5f ) );
            return notif;
        }

        /// <summary>
        /// Only the failed-quest form carries buttons.
        /// </summary>
        public override bool HasButtonWidgets() {
            return _titleHash == HUD_QuestFailed;
        }

        /// <summary>
        /// When another notification for the same quest arrives, this one finishes, so the newer
        /// message replaces it.
        /// </summary>
        public override void OnNotificationAdded( Notification notification ) {
            var questNotif = notification as QuestNotification;
            if ( questNotif != null && questNotif.Quest == Quest ) {
                Finished = true;
            }
        }
        public override void OnFinished() {
            base.OnFinished();

            // Closing the new-quest notice for the take-guns quest is what starts the related
            // hint.
            if ( _titleHash == HUD_NewQuest && Quest.Quest.Hash == ActiveQuest.QUEST_TakeGuns ) {
                Hud.Instance.HintManager.OnTakeGunsQuestStarted();
            }
        }

        /// <summary>
        /// New and completed notices autosave once, on the first update after they have fully faded
        /// in.
        /// </summary>
        public override void Update() {
            if ( _titleHash == HUD_NewQuest || _titleHash == HUD_QuestCompleted ) {
                if ( !AutosaveTriggered && Alpha >= 1.0f ) {
                    Session.Instance.AutoSave( false );
                    AutosaveTriggered = true;
                }
            }

            base.Update();
        }

        /// <summary>
        /// A failed notice is rebuilt through QuestFailed so that its buttons and screen centring
        /// are recreated.
        /// </summary>
        protected override Notification CopyImpl() {
            QuestNotification newNotification;
            if ( _titleHash == HUD_QuestFailed ) {
                newNotification = QuestFailed( Quest );
            } else {
                newNotification = new QuestNotification( _titleHash, Quest );
            }
            newNotification.AutosaveTriggered = this.AutosaveTriggered;
            return newNotification;
        }
    }

    /// <summary>
    /// Shows the translated quest group name, with a non-selectable quest widget directly beneath
    /// it. The height ends at the bottom of the quest widget.
    /// </summary>
    public class QuestAndGroupWidget : WidgetContainer {
        public QuestAndGroupWidget( ActiveQuest quest, float width ) {
            var name = new WidgetText( GameImpl.Translate( quest.Quest.GroupHash ), Widget.StyleType.Default );
            name.MaxWidth = width;
            AddChild( name );

            var questActive = new QuestWidget( quest, width );
            questActive.LocalOffset = new Vector2( 0.0f, name.Size.Y );
            questActive.Selectable = false;
            AddChild( questActive );

            Size = new Vector2( width, questActive.Bottom() );
        }
    }

    /// <summary>
    /// Text on the left and a square character icon at the top right, inside an outlined box.
    /// </summary>
    public class CharacterIconAndTextWidget : WidgetContainer {
        public CharacterIconAndTextWidget( string text, Character character, float iconSize, float width ) {
            Style = Widget.StyleType.Outline;
            Size = new Vector2( width, 0 );

            float x = WidgetContainer.DefaultSpacing;
            float y = WidgetContainer.DefaultSpacing;

            float iconContainerWidth = iconSize + WidgetContainer.DefaultSpacing;

            var textWidget = new WidgetText( text, Widget.StyleType.Default );
            // The text width leaves room for both side margins and the icon column.
            textWidget.MaxWidth = Size.X - WidgetContainer.DefaultSpacing * 2.0f - iconContainerWidth;
            textWidget.LocalOffset = new Vector2( x, y );
            AddChild( textWidget );

            y += textWidget.Size.Y + WidgetContainer.DefaultSpacing;

            var charIcon = new WidgetCharacterIcon( character, new Vector2( iconSize, iconSize ) );
            charIcon.LocalOffset = new Vector2( Size.X - WidgetContainer.DefaultSpacing - iconSize, WidgetContainer.DefaultSpacing );
            charIcon.OutlineCol = Color.White;
            AddChild( charIcon );

            // The height is the larger of the text block and the icon with margins. For example,
            // spacing 8, icon 64 and text 20 give max(36, 80) = 80.
            y = Math.Max( y, iconSize + WidgetContainer.DefaultSpacing * 2 );
            Size = new Vector2( Size.X, y );
        }
    }

    public class CharacterNotification : Notification {
        Character _character;
        string _text;

        public CharacterNotification( Character character, int titleHash, string text ) :
            base( titleHash, 0, null, new CharacterIconAndTextWidget( text, character, GameImpl.Instance.OldCoordinateConverter * 64.0f, CalcWidth() - GameImpl.Instance.OldCoordinateConverter * 48.0f ) ) {
            _character = character;
            _text = text;
        }

        public CharacterNotification( Character character, int titleHash, string text, int promptHash, Type infoPageType ) :
            base( titleHash, promptHash, infoPageType, new CharacterIconAndTextWidget( text, character, GameImpl.Instance.OldCoordinateConverter * 64.0f, CalcWidth() - GameImpl.Instance.OldCoordinateConverter * 48.0f ) ) {
            _character = character;
            _text = text;
        }

        /// <summary>
        /// Death, injury, bite and level-up messages are held back until combat ends.
        /// </summary>
        public override bool WantWaitUntilCombatFinished() {
            return _titleHash == Community.HUD_MemberDied || _titleHash == Community.HUD_MemberInjured || _titleHash == Community.HUD_MemberBitten || _titleHash == Skillset.HUD_LevelUp;
        }

        /// <summary>
        /// Deduplicates messages about the same character. Death outranks a bite, and a bite
        /// outranks an injury; the lower-ranked notice is finished. An equal-rank duplicate is
        /// dropped in favour of the notice already shown.
        /// </summary>
        public override void OnNotificationAdded( Notification notification ) {
            var charNotif = notification as CharacterNotification;
            if ( charNotif != null ) {
                if ( charNotif._character == _character ) {
                    if ( _titleHash == Community.HUD_MemberInjured ) {
                        if ( charNotif._titleHash == Community.HUD_MemberInjured ) {
                            charNotif.Finished = true;
                        } else if ( charNotif._titleHash == Community.HUD_MemberBitten ) {
                            Finished = true;
                        } else if ( charNotif._titleHash == Community.HUD_MemberDied ) {
                            Finished = true;
                        }
                    } else if ( _titleHash == Community.HUD_MemberBitten ) {
                        if ( charNotif._titleHash == Community.HUD_MemberInjured ) {
                            charNotif.Finished = true;
                        } else if ( charNotif._titleHash == Community.HUD_MemberBitten ) {
                            charNotif.Finished = true;
                        } else if ( charNotif._titleHash == Community.HUD_MemberDied ) {
                            Finished = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dismisses itself once the condition has resolved. An injury notice closes when no
        /// unbandaged injury remains. A bite notice closes when there are also no infected
        /// injuries. Either closes when the character is no longer alive and human.
        /// </summary>
        public override void Update() {
            if ( _titleHash == Community.HUD_MemberInjured && !_character.HasUnbandagedInjury( 0 ) ) {
                Finished = true;
            }
            if ( _titleHash == Community.HUD_MemberBitten && !_character.HasAnyInfectedInjuries() && !_character.HasUnbandagedInjury( 0 ) ) {
                Finished = true;
            }
            if ( _titleHash == Community.HUD_MemberInjured || _titleHash == Community.HUD_MemberBitten ) {
                if ( !_character.AliveAndNotZombie ) {
                    Finished = true;
                }
            }

            base.Update();
        }

        /// <summary>
        /// Keeps the prompt and info page, so copies from either constructor match.
        /// </summary>
        protected override Notification CopyImpl() {
            return new CharacterNotification( _character, _titleHash, _text, _promptHash, _infoPageType );
        }
    }


    /// <summary>
    /// Announces a hunter group of zombies or looters, with the town named in the message and a
    /// link to the map.
    /// </summary>
    public class HunterNotification : Notification {
        Town _spawnInTown;
        CommunityType _communityType;

        public static int HUD_HunterZombies = StringUtil.JenkinsHash( "HUD_HunterZombies" );
        public static int HUD_HunterZombiesMsg = StringUtil.JenkinsHash( "HUD_HunterZombiesMsg" );
        public static int HUD_HunterLooters = StringUtil.JenkinsHash( "HUD_HunterLooters" );
        public static int HUD_HunterLootersMsg = StringUtil.JenkinsHash( "HUD_HunterLootersMsg" );

        /// <summary>
        /// Builds its content before calling base.Init, because the layout needs the community
        /// type. Any other community type leaves the hashes at 0 and the icon null.
        /// </summary>
        public HunterNotification( Town spawnInTown, CommunityType communityType ) {
            _spawnInTown = spawnInTown;
            _communityType = communityType;

            int titleHash = 0;
            int msgHash = 0;
            Texture2D iconTexture = null;
            switch ( _communityType ) {
                case CommunityType.HunterZombie:
                    titleHash = HUD_HunterZombies;
                    msgHash = HUD_HunterZombiesMsg;
                    iconTexture = Minimap.HunterZombieIcon;
                    break;
                case CommunityType.HunterLooter:
                    titleHash = HUD_HunterLooters;
                    msgHash = HUD_HunterLootersMsg;
                    iconTexture = Minimap.HunterLooterIcon;
                    break;
            }

            StringBuilder _sb = new StringBuilder( 100 );
            _sb.Append( GameImpl.Translate( msgHash ) );
            // The translated message holds a %1 placeholder, which is replaced with the town's
            // translated unique ID.
            _sb.Replace( "%1", GameImpl.Translate( spawnInTown.GetUniqueID() ) );

            var widget = new WidgetContainer( new Vector2( CalcWidth() - 48 * GameImpl.Instance.OldCoordinateConverter, 0 ) );
            widget.Style = Widget.StyleType.Outline;

            var icon = new WidgetImage( iconTexture, GameImpl.Instance.ConvertOldScreenPos( new Vector2( 64, 64 ) ) );
            // The icon sits at the top right. The text to its left loses the icon width and two
            // spacings.
            icon.LocalOffset = new Vector2( widget.Size.X - DefaultSpacing - icon.Size.X, DefaultSpacing );
            widget.AddChild( icon );

            var text = new WidgetText( _sb, Widget.StyleType.Default );
            text.LocalOffset = new Vector2( DefaultSpacing, DefaultSpacing );
            text.MaxWidth = widget.Size.X - icon.Size.X - DefaultSpacing * 2.0f;
            widget.AddChild( text );

            // The height reaches whichever of the text or icon extends lower, plus one spacing.
            widget.Size.Y = Math.Max( text.Bottom(), icon.Bottom() ) + DefaultSpacing;

            base.Init( titleHash, 0, typeof( MapPage ), widget, CalcWidth(), true );
        }

        /// <summary>
        /// Always waits for combat to end, whatever the community type.
        /// </summary>
        public override bool WantWaitUntilCombatFinished() {
            return true;
        }

        protected override Notification CopyImpl() {
            return new HunterNotification( _spawnInTown, _communityType );
        }
    }

    /// <summary>
    /// Uses three 128-pixel-square source rectangles stacked vertically in Widget.CloseIcon.
    /// </summary>
    public class NotificationCloseButton : ClickableIcon {
        public NotificationCloseButton( Vector2 size )
            : base( Widget.CloseIcon, size, new Rectangle( 0, 0, 128, 128 ), new Rectangle( 0, 128, 128, 128 ), new Rectangle( 0, 256, 128, 128 ), null ) {
        }

        /// <summary>
        /// Must be a direct child of a Notification. With any other parent, the cast yields null
        /// and the assignment throws.
        /// </summary>
        protected override void OnClicked() {
            ( Parent as Notification ).Finished = true;
        }
    }

    /// <summary>
    /// A pickup or loss message anchored near the bottom-left corner. It manages its own timing and
    /// fade, separately from Notification.
    /// </summary>
    public class EquipmentNotification : WidgetContainer {
        /// <summary>
        /// The time a full fade in or fade out takes.
        /// </summary>
        const float FadeTime = 0.25f; // in seconds
        Equipment _item;
        int _amount;

        /// <summary>
        /// Finished starts the fade-out. Alpha is the current opacity, from 0 to 1.
        /// </summary>
        protected bool Finished = false;
        protected float DisplayedTime = 0;
        protected float Alpha = 0.0f;

        public EquipmentNotification( Equipment item, int amount ) {
            _item = item;
            _amount = amount;

            // Uses larger padding when large fonts are enabled.
            float padding = ( GameImpl.Instance.LargeFonts ? 20f : 16f ) * GameImpl.Instance.OldCoordinateConverter;
            Style = StyleType.Button;

            var image = new WidgetImage( item.Icon, GameImpl.Instance.ConvertOldScreenPos( new Vector2( 64, 64 ) ) );
            image.OutlineCol = Color.White;
            image.LocalOffset = new Vector2( padding, padding );
            AddChild( image );

            var text = new WidgetText( item.GetDisplayNameString(), StyleType.Default );
            text.LocalOffset = new Vector2( image.Right() + DefaultSpacing, padding );
            AddChild( text );

            StringBuilder _sb = new StringBuilder( 10 );
            // Non-negative amounts get an explicit plus sign, while negative ones keep their own
            // minus. So 3 gives "+3", 0 gives "+0" and -2 gives "-2".
            if ( amount >= 0 ) {
                _sb.Append( '+' );
            }
            _sb.AppendWithoutGarbage( amount );

            var amountText = new WidgetText( _sb, StyleType.Default );
            amountText.LocalOffset = new Vector2( image.Right() + DefaultSpacing, text.Bottom() + DefaultSpacing );
            AddChild( amountText );

            // The width fits the wider of the two text lines, and the height fits the taller of
            // the name text and the image, each plus padding.
            Size = new Vector2( Math.Max( text.Right(), amountText.Right() ) + padding, Math.Max( text.Bottom(), image.Bottom() ) + padding );
            // Placed 32 scaled units from the left edge and 64 above the bottom edge of the main
            // viewport.
            LocalOffset = new Vector2( 32 * GameImpl.Instance.OldCoordinateConverter, Session.MainViewport.Height - Size.Y - 64 * GameImpl.Instance.OldCoordinateConverter );
        }

        public override void Update() {
            // DisplayedTime is still 0 only on the first update, provided FrameTime is positive,
            // so the sound plays once.
            if ( DisplayedTime == 0 ) {
                SoundManager.PlayMenuSoundFromList( SoundManager.NotificationSounds );
            }
            DisplayedTime += GameImpl.FrameTime;
            // After 3 seconds on screen the notice switches to fading out.
            if ( DisplayedTime >= 3.0f ) // just a hard-coded number for now
            {
                Finished = true;
            }

            // Alpha moves by FrameTime/FadeTime toward 1 or 0. At 60 frames per second that is
            // about 0.067 per frame, so each fade takes 15 frames.
            Alpha = MathHelper.Clamp( Alpha + GameImpl.FrameTime * ( Finished ? -1.0f : 1.0f ) / FadeTime, 0.0f, 1.0f );

            base.Update();
        }

        public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint ) {
            // Scaling the tint by Alpha fades every child together.
            base.Draw( spriteBatch, offset, tint * Alpha );
        }

        /// <summary>
        /// Reports completion only after the fade-out reaches zero, so removing the notice never
        /// cuts the fade short.
        /// </summary>
        public bool IsFinished() {
            return Finished && Alpha == 0.0f;
        }

        /// <summary>
        /// The copy starts fresh, so its timer, fade and sound restart.
        /// </summary>
        public EquipmentNotification Copy() {
            return new EquipmentNotification( _item, _amount );
        }
    }
}
