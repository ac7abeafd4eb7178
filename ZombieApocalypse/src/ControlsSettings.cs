/*
 * Presents the keyboard and mouse bindings as a scrollable list of binding rows, section titles,
 * mouse-option check boxes and a sensitivity slider, followed by reset, gamepad and back buttons.
 * The constructor creates every list row once. UpdateControlsList then re-adds only the rows whose
 * hide predicate is false, so it is rerun whenever a mapping changes the set of visible rows.
 * Clicking a binding row makes HandleInput capture the next key or mouse button into that binding.
 * Every change to mappings or sensitivity sets SaveRequired for the caller to act on.
 */
namespace ZombieApocalypse {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class ControlsSettings : BaseMenu {

        /// <summary>
        /// Master list of every row in display order, including rows that are currently hidden. The
        /// same instances are reused each time the visible list is rebuilt.
        /// </summary>
        private List< ControlListItemWidget > ControlBindingWidgets = new List< ControlListItemWidget >();
        private WidgetContainer ControlsList;
        /// <summary>
        /// The binding row currently waiting for a key or button, or null when no capture is in
        /// progress. While it is non-null, HandleInput swallows all input.
        /// </summary>
        private ControlBindingWidget CurrentPressAKey;
        /// <summary>
        /// Set to true by every mapping, reset or sensitivity change. Nothing in this class clears
        /// it.
        /// </summary>
        public bool SaveRequired;

        public ControlsSettings() {
            // The order of the Add calls is the on-screen order. Each check box is followed by the
            // rows it replaces, so those rows sit directly beneath it.
            this.AddControlBinding( InputFunction.MainAction, "INPUT_MainAction" );
            this.AddControlBinding( InputFunction.AlternateAction, "INPUT_AlternateAction" );
            this.AddControlBinding( InputFunction.Kick, "INPUT_Kick" );
            this.AddControlBinding( InputFunction.Reload, "INPUT_Reload" );
            this.AddControlBinding( InputFunction.Fire, "INPUT_Fire" );
            this.AddControlBinding( InputFunction.Aim, "INPUT_Aim" );
            this.AddControlBinding( InputFunction.MoveForward, "INPUT_MoveForward" );
            this.AddControlBinding( InputFunction.MoveBackward, "INPUT_MoveBackward" );
            this.AddControlBinding( InputFunction.MoveLeft, "INPUT_MoveLeft" );
            this.AddControlBinding( InputFunction.MoveRight, "INPUT_MoveRight" );
            this.AddControlBinding( InputFunction.Sprint, "INPUT_Sprint" );
            this.AddCheckBox( "INPUT_CheckBox_MouseLook", new ControlsCheckBox.IsChecked( this.MouseLook ), new ControlsCheckBox.OnChecked( this.ToggleMouseLook ) );
            // These keyboard camera-rotation rows disappear while camera rotation is mapped to
            // mouse movement.
            this.AddControlBinding( InputFunction.RotateCameraLeft, "INPUT_RotateCameraLeft", new ControlListItemWidget.IsHidden( this.MouseLook ) );
            this.AddControlBinding( InputFunction.RotateCameraRight, "INPUT_RotateCameraRight", new ControlListItemWidget.IsHidden( this.MouseLook ) );
            // The slider is hidden in the opposite case, because mouse sensitivity only matters
            // while mouse look is on.
            this.AddSliderBar( "INPUT_SliderBar_MouseSensitivity", new SliderBar.SetAmountFunc( this.SetMouseSensitivity ), new SliderBar.GetAmountFunc( this.GetMouseSensitivity ), new ControlListItemWidget.IsHidden( this.KeyboardLook ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseTarget", new ControlsCheckBox.IsChecked( this.MouseTarget ), new ControlsCheckBox.OnChecked( this.ToggleMouseTarget ) );
            this.AddControlBinding( InputFunction.TargetLeft, "INPUT_TargetLeft", new ControlListItemWidget.IsHidden( this.MouseTarget ) );
            this.AddControlBinding( InputFunction.TargetRight, "INPUT_TargetRight", new ControlListItemWidget.IsHidden( this.MouseTarget ) );
            this.AddControlBinding( InputFunction.TargetHead, "INPUT_TargetHead", new ControlListItemWidget.IsHidden( this.MouseTarget ) );
            this.AddControlBinding( InputFunction.TargetLegs, "INPUT_TargetLegs", new ControlListItemWidget.IsHidden( this.MouseTarget ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelEquip", new ControlsCheckBox.IsChecked( this.MouseWheelEquip ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelEquip ) );
            this.AddControlBinding( InputFunction.EquipPrevious, "INPUT_EquipPrevious", new ControlListItemWidget.IsHidden( this.MouseWheelEquip ) );
            this.AddControlBinding( InputFunction.EquipNext, "INPUT_EquipNext", new ControlListItemWidget.IsHidden( this.MouseWheelEquip ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelSpeech", new ControlsCheckBox.IsChecked( this.MouseWheelSpeech ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelSpeech ) );
            this.AddControlBinding( InputFunction.SpeechPrevious, "INPUT_SpeechPrevious", new ControlListItemWidget.IsHidden( this.MouseWheelSpeech ) );
            this.AddControlBinding( InputFunction.SpeechNext, "INPUT_SpeechNext", new ControlListItemWidget.IsHidden( this.MouseWheelSpeech ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelControl", new ControlsCheckBox.IsChecked( this.MouseWheelControl ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelControl ) );
            this.AddControlBinding( InputFunction.ControlPrevious, "INPUT_ControlPrevious", new ControlListItemWidget.IsHidden( this.MouseWheelControl ) );
            this.AddControlBinding( InputFunction.ControlNext, "INPUT_ControlNext", new ControlListItemWidget.IsHidden( this.MouseWheelControl ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelControlFollowers", new ControlsCheckBox.IsChecked( this.MouseWheelControlFollowers ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelControlFollowers ) );
            this.AddControlBinding( InputFunction.ControlFollowersPrevious, "INPUT_ControlFollowersPrevious", new ControlListItemWidget.IsHidden( this.MouseWheelControlFollowers ) );
            this.AddControlBinding( InputFunction.ControlFollowersNext, "INPUT_ControlFollowersNext", new ControlListItemWidget.IsHidden( this.MouseWheelControlFollowers ) );
            this.AddControlBinding( InputFunction.ControlPipCharacter, "INPUT_ControlPipCharacter" );
            this.AddTitle( "INPUT_Title_CommandMode" );
            this.AddControlBinding( InputFunction.CommandMode, "INPUT_CommandMode" );
            this.AddControlBinding( InputFunction.CommandMode_MoveFast, "INPUT_CommandMode_MoveFast" );
            this.AddControlBinding( InputFunction.CommandMode_MainAction, "INPUT_CommandMode_MainAction" );
            this.AddControlBinding( InputFunction.CommandMode_AlternateAction, "INPUT_CommandMode_AlternateAction" );
            this.AddControlBinding( InputFunction.CommandMode_RotateCameraLeft, "INPUT_CommandMode_RotateCameraLeft" );
            this.AddControlBinding( InputFunction.CommandMode_RotateCameraRight, "INPUT_CommandMode_RotateCameraRight" );
            this.AddControlBinding( InputFunction.RotateBuildingClockwise, "INPUT_RotateBuildingClockwise" );
            this.AddControlBinding( InputFunction.RotateBuildingAntiClockwise, "INPUT_RotateBuildingAntiClockwise" );
            this.AddControlBinding( InputFunction.CommandMode_DecreasePlaySpeed, "INPUT_CommandMode_DecreasePlaySpeed" );
            this.AddControlBinding( InputFunction.CommandMode_IncreasePlaySpeed, "INPUT_CommandMode_IncreasePlaySpeed" );
            this.AddTitle( "INPUT_Title_Menus" );
            this.AddControlBinding( InputFunction.TitleMenu, "INPUT_TitleMenu" );
            this.AddControlBinding( InputFunction.Inventory, "INPUT_Inventory" );
            this.AddControlBinding( InputFunction.Community, "INPUT_Community" );
            this.AddControlBinding( InputFunction.Quests, "INPUT_Quests" );
            this.AddControlBinding( InputFunction.Map, "INPUT_Map" );
            // The cheat binding row exists only if cheat mode is enabled when this menu is
            // constructed. Enabling cheat mode later does not add the row to an already built
            // menu.
            if( GameImpl.Instance.IsCheatModeEnabled() ) {
                this.AddControlBinding( InputFunction.CheatMenu, "INPUT_CheatMenu" );
            }
            this.AddControlBinding( InputFunction.QuickSave, "INPUT_QuickSave" );
            this.AddControlBinding( InputFunction.QuickLoad, "INPUT_QuickLoad" );
            this.AddControlBinding( InputFunction.Menu_MainAction, "INPUT_Menu_MainAction" );
            this.AddControlBinding( InputFunction.Menu_Click, "INPUT_Menu_Click" );
            this.AddControlBinding( InputFunction.Menu_Back, "INPUT_Menu_Back" );
            this.AddControlBinding( InputFunction.Menu_Up, "INPUT_Menu_Up" );
            this.AddControlBinding( InputFunction.Menu_Down, "INPUT_Menu_Down" );
            this.AddControlBinding( InputFunction.Menu_Left, "INPUT_Menu_Left" );
            this.AddControlBinding( InputFunction.Menu_Right, "INPUT_Menu_Right" );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelMenuScroll", new ControlsCheckBox.IsChecked( this.MouseWheelMenuScroll ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelMenuScroll ) );
            this.AddControlBinding( InputFunction.Menu_ScrollUp, "INPUT_Menu_ScrollUp", new ControlListItemWidget.IsHidden( this.MouseWheelMenuScroll ) );
            this.AddControlBinding( InputFunction.Menu_ScrollDown, "INPUT_Menu_ScrollDown", new ControlListItemWidget.IsHidden( this.MouseWheelMenuScroll ) );
            this.AddCheckBox( "INPUT_CheckBox_MouseWheelMapZoom", new ControlsCheckBox.IsChecked( this.MouseWheelMapZoom ), new ControlsCheckBox.OnChecked( this.ToggleMouseWheelMapZoom ) );
            this.AddControlBinding( InputFunction.MapZoom_In, "INPUT_MapZoom_In", new ControlListItemWidget.IsHidden( this.MouseWheelMapZoom ) );
            this.AddControlBinding( InputFunction.MapZoom_Out, "INPUT_MapZoom_Out", new ControlListItemWidget.IsHidden( this.MouseWheelMapZoom ) );
            this.AddTitle( "INPUT_Weapons" );
            this.AddControlBinding( InputFunction.Weapon_Fists, "INPUT_Weapon_Fists" );
            this.AddControlBinding( InputFunction.Weapon_Pistol, "INPUT_Weapon_Pistol" );
            this.AddControlBinding( InputFunction.Weapon_Shotgun, "INPUT_Weapon_Shotgun" );
            this.AddControlBinding( InputFunction.Weapon_AssaultRifle, "INPUT_Weapon_AssaultRifle" );
            this.AddControlBinding( InputFunction.Weapon_SniperRifle, "INPUT_Weapon_SniperRifle" );
            this.AddControlBinding( InputFunction.Weapon_RPG, "INPUT_Weapon_RPG" );
            this.AddControlBinding( InputFunction.Weapon_MolotovCocktail, "INPUT_Weapon_MolotovCocktail" );
            this.AddControlBinding( InputFunction.Weapon_Toolbox, "INPUT_Weapon_Toolbox" );
            this.AddControlBinding( InputFunction.Weapon_WateringCan, "INPUT_Weapon_WateringCan" );
            this.AddControlBinding( InputFunction.Weapon_Corn, "INPUT_Weapon_Corn" );
            this.AddControlBinding( InputFunction.Weapon_BrainScanner, "INPUT_Weapon_BrainScanner" );
            // These buttons go into the base menu's Items rather than the scrolling list, so they
            // stay outside the scrolled area.
            this.Items.Add( new MenuItem( GameImpl.Translate( "MENU_ResetToDefaults" ), new MenuItemSelected( this.OnResetToDefaults ) ) );
            this.Items.Add( new MenuItem( GameImpl.Translate( "MENU_ResetToDefaultsWASD" ), new MenuItemSelected( this.OnResetToDefaultsWASD ) ) );
            this.Items.Add( new MenuItem( GameImpl.Translate( "MENU_GamepadControls" ), new MenuItemSelected( this.OnGamepadControls ) ) );
            this.Items.Add( new MenuItem( GameImpl.Translate( "HUD_Back" ), new MenuItemSelected( this.OnBack ) ) );
        }

        private void AddControlBinding( InputFunction inputFunction, string caption ) {
            // A null hide predicate means the row is always shown.
            this.AddControlBinding( inputFunction, caption, null );
        }

        private void AddControlBinding( InputFunction inputFunction, string caption, ControlListItemWidget.IsHidden isHiddenFunc ) {
            ControlBindingWidget widget = new ControlBindingWidget( inputFunction, GameImpl.Translate( caption ) );
            widget.IsHiddenFunc = isHiddenFunc;
            this.ControlBindingWidgets.Add( widget );
        }

        private void AddTitle( string caption ) {
            this.ControlBindingWidgets.Add( new ControlsTitle( GameImpl.Translate( caption ) ) );
        }

        private void AddCheckBox( string caption, ControlsCheckBox.IsChecked isCheckedFunc, ControlsCheckBox.OnChecked onCheckedFunc ) {
            this.ControlBindingWidgets.Add( new ControlsCheckBox( GameImpl.Translate( caption ), isCheckedFunc, onCheckedFunc ) );
        }

        private void AddSliderBar( string caption, SliderBar.SetAmountFunc setAmount, SliderBar.GetAmountFunc getAmount, ControlListItemWidget.IsHidden isHiddenFunc ) {
            ControlsSlider widget = new ControlsSlider( GameImpl.Translate( caption ), setAmount, getAmount );
            widget.IsHiddenFunc = isHiddenFunc;
            this.ControlBindingWidgets.Add( widget );
        }

        /// <summary>
        /// MouseLook and KeyboardLook are exact opposites over the same mapping. One drives the
        /// rotate-key rows and the other drives the slider.
        /// </summary>
        private bool MouseLook() {
            return Input.Instance.IsMappedToMouseMovement( InputFunction.RotateCamera );
        }

        private bool KeyboardLook() {
            return !Input.Instance.IsMappedToMouseMovement( InputFunction.RotateCamera );
        }

        private bool MouseTarget() {
            return Input.Instance.IsMappedToMouseMovement( InputFunction.Target );
        }

        private bool MouseWheelEquip() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.Equip );
        }

        private bool MouseWheelSpeech() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.Speech );
        }

        private bool MouseWheelControl() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.Control );
        }

        private bool MouseWheelControlFollowers() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.ControlFollowers );
        }

        private bool MouseWheelMenuScroll() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.Menu_Scroll );
        }

        private bool MouseWheelMapZoom() {
            return Input.Instance.IsMappedToMouseWheel( InputFunction.MapZoom );
        }

        private void ToggleMouseLook() {
            // Reads the current state and writes the opposite mapping: None when mouse movement
            // currently drives the camera, Move otherwise. The list is then rebuilt because the
            // hide predicates read this same mapping.
            Input.Instance.SetInputMappingMouseButton( InputFunction.RotateCamera, this.MouseLook() ? MouseButtons.None : MouseButtons.Move, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseTarget() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.Target, this.MouseTarget() ? MouseButtons.None : MouseButtons.Move, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelEquip() {
            // The wheel toggles follow the same pattern as the movement toggles. They switch
            // between Wheel and None, then rebuild the list so the key rows for that function
            // appear or disappear.
            Input.Instance.SetInputMappingMouseButton( InputFunction.Equip, this.MouseWheelEquip() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelSpeech() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.Speech, this.MouseWheelSpeech() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelControl() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.Control, this.MouseWheelControl() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelControlFollowers() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.ControlFollowers, this.MouseWheelControlFollowers() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelMenuScroll() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.Menu_Scroll, this.MouseWheelMenuScroll() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private void ToggleMouseWheelMapZoom() {
            Input.Instance.SetInputMappingMouseButton( InputFunction.MapZoom, this.MouseWheelMapZoom() ? MouseButtons.None : MouseButtons.Wheel, true );
            UpdateControlsList();
            SaveRequired = true;
        }

        private float GetMouseSensitivity() {
            // Sensitivity lives in a static on GameCamera, so the slider edits the live camera
            // setting directly.
            return GameCamera.RotationSensitivityMouse;
        }

        private void SetMouseSensitivity( float sensitivity ) {
            GameCamera.RotationSensitivityMouse = sensitivity;
            SaveRequired = true;
        }

        public override void Populate() {
            // ControlsList is created before UpdateControlsList runs, because that method
            // dereferences it. The list is sized to 80% by 60% of the screen.
            this.BuildMenu( 0.74f );
            Vector2 ScreenSize = GameImpl.Instance.GetScreenSize();
            this.ControlsList = new WidgetContainer( new Vector2( ScreenSize.X * 0.8f, ScreenSize.Y * 0.6f ) );
            this.UpdateControlsList();
            this.AddChild( this.ControlsList );
            PortraitGallery.Instance.SetPortrait( 0, "UNIQUEID_AmeliaMurphy", new Color( 140, 134, 70 ), new Vector2( 1, 0 ) );
            PortraitGallery.Instance.SetPortrait( 1, "UNIQUEID_JackVermillion", new Color( 185, 101, 35 ), new Vector2( 0, 1 ) );
            PortraitGallery.Instance.SetPortrait( 2, "UNIQUEID_MaudGilbert", new Color( 247, 148, 29 ), new Vector2( -1, 0 ) );
            PortraitGallery.Instance.SetupPanels( 40, 700, 20, 660, 360, 800, 330, 860 );
            PortraitGallery.Instance.GeneratePortraits();
        }

        private void UpdateControlsList() {
            // Children are removed and the surviving rows re-added in master-list order. This is
            // how rows hidden or revealed by a toggle take effect.
            this.ControlsList.DeleteAllChildren();
            this.ControlsList.Style = Widget.StyleType.OutlineAndBackground;
            this.ControlsList.BackgroundCol = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
            this.ControlsList.Scrollable = true;
            // These style settings are reapplied on every rebuild and are not changed anywhere
            // else in this class.
            this.ControlsList.AllowCursorUpDownToLeaveMe = true;
            this.UpdateControlsListPos();
            // Rows are stacked with a 4-unit gap above each one. For example, three visible rows
            // 30 units tall land at Y = 4, 38 and 72, which gives a contents height of 106.
            float Y = 4;
            foreach( ControlListItemWidget bindingWidget in this.ControlBindingWidgets ) {
                if( bindingWidget.IsHiddenFunc == null || !bindingWidget.IsHiddenFunc() ) {
                    this.ControlsList.AddChild( bindingWidget );
                    bindingWidget.LocalOffset = new Vector2( 0, Y );
                    // Each row is narrowed by the scrollbar width so that it does not sit under
                    // the scrollbar. The width is set before Populate so the row lays itself out
                    // at that width.
                    bindingWidget.Size.X = this.ControlsList.Size.X - Widget.ScrollbarWidth;
                    bindingWidget.Populate();
                    Y += bindingWidget.Size.Y + 4;
                }
            }
            // The contents size tells the scrollable container how far it can scroll. The
            // Scroll(0) call comes after the contents size has been set.
            this.ControlsList.ContentsSize = new Vector2( this.ControlsList.Size.X, Y );
            this.ControlsList.Scroll( 0 );
        }

        private void UpdateControlsListPos() {
            Vector2 screenSize = GameImpl.Instance.GetScreenSize();
            // The list is centred horizontally. Vertically it moves from just above the top of the
            // screen (-height - 1) to centred and raised by 64 old-screen units. The factor max(0,
            // 2*Transition - 1) keeps the list off-screen for the first half of the transition and
            // slides it in over the second half, so Transition 0.75 places it halfway.
            this.ControlsList.LocalOffset = new Vector2( screenSize.X * 0.5f - this.ControlsList.Size.X * 0.5f, MathHelper.Lerp( -this.ControlsList.Size.Y-1.0f, screenSize.Y * 0.5f - this.ControlsList.Size.Y * 0.5f - GameImpl.Instance.ConvertOldScreenInt( 64 ), Math.Max( 0, this.Transition * 2 - 1 ) ) );
        }

        public override void UpdateImpl() {
            // The list is repositioned every frame before the base update so that it tracks the
            // menu's Transition value.
            this.UpdateControlsListPos();
            base.UpdateImpl();
        }

        public override bool HandleInput( Input input ) {
            if( this.CurrentPressAKey != null ) {
                // Every key index below HandledKey.Length is tried as a Keys value. The first one
                // just pressed becomes the binding, and the capture ends.
                for( int i = 0; i < Input.Instance.HandledKey.Length; i++ )
                if( Input.Instance.IsKeyJustPressed( (Keys)i, true ) ) {
                    Input.Instance.SetInputMappingKey( this.CurrentPressAKey.InputFunction, (Keys)( i ), true );
                    this.CurrentPressAKey.StopListeningForInput();
                    this.CurrentPressAKey = null;
                    this.SaveRequired = true;
                    return true;
                }
                // Mouse buttons 0 to 4 are checked only after the key scan, so a key pressed in
                // the same frame wins.
                for( int i = 0; i <= 4; i++ )
                if( Input.Instance.IsMouseButtonJustPressed( (MouseButtons)i, true ) ) {
                    Input.Instance.SetInputMappingMouseButton( this.CurrentPressAKey.InputFunction, (MouseButtons)( i ), true );
                    this.CurrentPressAKey.StopListeningForInput();
                    this.CurrentPressAKey = null;
                    this.SaveRequired = true;
                    return true;
                }
                // Returning true while still listening consumes all input, so menu navigation and
                // back do not act until a key or button is captured.
                return true;
            }
            return base.HandleInput( input );
        }

        public override void Click() {
            // A binding row starts a capture and a check box flips its mouse option. Any other
            // selection falls through to the base menu's click handling.
            ControlBindingWidget controlBindingWidget = this.Selected as ControlBindingWidget;
            if( controlBindingWidget != null ) {
                SoundManager.PlayMenuSound( SoundManager.SelectSound );
                // After this call, the next HandleInput call delivers the key or button to this
                // row.
                controlBindingWidget.StartListeningForInput();
                this.CurrentPressAKey = controlBindingWidget;
                return;
            }
            ControlsCheckBox controlsCheckBox = this.Selected as ControlsCheckBox;
            if( controlsCheckBox != null ) {
                SoundManager.PlayMenuSound( SoundManager.SelectSound );
                controlsCheckBox.OnCheckedFunc();
                return;
            }
            base.Click();
        }

        private void OnResetToDefaults() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            // DefaultWASD is set before the default mappings are rebuilt. The two reset handlers
            // differ only in this flag.
            GameImpl.Instance.DefaultWASD = false;
            Input.Instance.SetupDefaultInputMappings();
            GameCamera.RotationSensitivityMouse = GameCamera.RotationSensitivityMouseDefault;
            // Rebuilds the list because the defaults may change which mouse options are on, and so
            // which rows are hidden.
            this.UpdateControlsList();
            this.SaveRequired = true;
        }

        private void OnResetToDefaultsWASD() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            GameImpl.Instance.DefaultWASD = true;
            Input.Instance.SetupDefaultInputMappings();
            GameCamera.RotationSensitivityMouse = GameCamera.RotationSensitivityMouseDefault;
            this.UpdateControlsList();
            this.SaveRequired = true;
        }

        private void OnGamepadControls() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            // Opens the gamepad controls screen as a child of this menu.
            this.ChildMenu = new ControlsHelp();
        }

        private void OnBack() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            // The menu-item path plays the select sound before closing. Back closes without a
            // sound.
            this.Finished = true;
        }

        public override void Back() {
            this.Finished = true;
        }

    }
}
