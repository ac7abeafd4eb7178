/*
 * Turns raw keyboard, mouse and gamepad readings into answers about named game functions, each
 * bound to a list of pad buttons plus at most one key or one mouse button. Update must run once
 * per frame before any query: it rotates the previous and current device states, expires captures,
 * tracks whether the pad or the keyboard and mouse was used last, and clips or re-centres the
 * hardware cursor during a running session. Queries capture the physical input they read, so a
 * later query in the same frame for another function sharing that input reads it as not pressed.
 * Bindings start from defaults built in the constructor and can be replaced per function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Cursor = System.Windows.Forms.Cursor;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace ZombieApocalypse
{
    /// <summary>
    /// Holds both the binding table and the per-frame device state. The static Instance points at
    /// the most recently constructed object, so other code reaches it without passing it around.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Built once, when the type is first used, by StringUtil.GetEnumNames from the
        /// InputFunction enum. It is static, so every instance shares the same array.
        /// </summary>
        public static string[] InputFunctionNames = StringUtil.GetEnumNames<InputFunction>();
        public const float TriggerPressedThreshold = 0.9f;
        public const float StickDeadZone = 0.1f;

        /// <summary>
        /// Capture states for one physical input. None leaves it free to be queried. ThisFrame
        /// blocks further queries until the next Update. UntilReleased blocks them across frames
        /// until Update sees the input released. A blocked input reads as false or 0 in the query
        /// methods.
        /// </summary>
        public enum Captured : int
        {
            None = 0,
            ThisFrame = 1,
            UntilReleased = 2,
        }

        #region Monobehaviour

        /// <summary>
        /// Written by the constructor and cleared by Dispose. Nothing else in this class assigns
        /// it.
        /// </summary>
        private static Input _instance;

        /// <summary>
        /// Returns null before the first construction and after Dispose.
        /// </summary>
        public static Input Instance { get { return _instance; } }

        /// <summary>
        /// Each construction replaces the static instance, so the most recently created Input is
        /// the one Instance returns.
        /// </summary>
        public Input()
        {
            _instance = this;
            
            // SetupDefaultInputMappings reads GameImpl.Instance.DefaultWASD, so the game object
            // must already exist when an Input is constructed. The mapping table is usable
            // straight after construction, before Init runs.
            SetupDefaultInputMappings();
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Only seeds the logical cursor. It does not move the hardware mouse or touch the device
        /// states, which Update fills in. The halves use integer division, so a 1281 by 721 screen
        /// gives (640, 360).
        /// </summary>
        public void Init(int screen_width, int screen_height)
        {
            // The cursor starts at the screen centre, with the old position equal to it so the
            // first frame reports no movement.
            OldCursorPos.X = CursorPos.X = screen_width / 2;
            OldCursorPos.Y = CursorPos.Y = screen_height / 2;
        }

        /// <summary>
        /// Leaves the mapping table and device states untouched, so the object still answers
        /// queries through any reference that is kept.
        /// </summary>
        public void Dispose()
        {
            // This only clears the static reference. Any cursor clip stays in place until
            // SetCursorClip(false) is called.
            _instance = null;
        }

        #endregion

        #region Input Mapping

        /// <summary>
        /// Scales a per-frame mouse delta in pixels into the 0..1 analogue range used by the
        /// movement entries in GetMouseButtonState. It is private static and nothing assigns it, so
        /// it is the same for every instance.
        /// </summary>
        private static float MouseSensitivity = 0.01f;
        /// <summary>
        /// Scales the per-frame change in ScrollWheelValue for the WheelUp and WheelDown entries.
        /// GetMouseButtonState clamps the scaled result.
        /// </summary>
        private static float MouseWheelSensitivity = 0.1f;

        /// <summary>
        /// This is indexed by (int)InputFunction, so every enum value must be below 105.
        /// </summary>
        public MappedInput[] InputMappings = new MappedInput[105];

        /// <summary>
        /// Resets every slot to the empty binding that the query methods skip: a null pad list, key
        /// 0 and MouseButtons.None.
        /// </summary>
        private void ClearInputMappings()
        {
            for (int i = 0; i < InputMappings.Length; ++i)
            {
                InputMappings[i].PadButtons = null;
                InputMappings[i].Key = 0;
                InputMappings[i].MouseButton = MouseButtons.None;
                InputMappings[i].DefaultOverridden = false;
            }
        }
        
        /// <summary>
        /// Rebuilds the whole table with pad bindings first, then keyboard, then mouse. Key and
        /// mouse bindings share one slot, so where a function is given both, the later call wins.
        /// Pad lists are stored separately and survive. Overrides applied earlier through
        /// SetOverriddenInputMapping are wiped by the clear, so saved overrides only take effect
        /// again if they are reapplied after this runs.
        /// </summary>
        public void SetupDefaultInputMappings()
        {
            // Pad bindings append, so they are cleared first to stop a second call from
            // duplicating every button.
            ClearInputMappings();

            // Xbox 360 buttons
            const Buttons A = Buttons.A;
            const Buttons B = Buttons.B;
            const Buttons X = Buttons.X;
            const Buttons Y = Buttons.Y;
            const Buttons LeftStick = Buttons.LeftStick;
            const Buttons RightStick = Buttons.RightStick;
            const Buttons LeftTrigger = Buttons.LeftTrigger;
            const Buttons RightTrigger = Buttons.RightTrigger;
            const Buttons LeftBumper = Buttons.LeftShoulder;
            const Buttons RightBumper = Buttons.RightShoulder;
            // ReSharper disable InconsistentNaming
            const Buttons RThumbstickUp = Buttons.RightThumbstickUp;
            const Buttons RThumbstickDown = Buttons.RightThumbstickDown;
            const Buttons RThumbstickLeft = Buttons.RightThumbstickLeft;
            const Buttons RThumbstickRight = Buttons.RightThumbstickRight;
            const Buttons LThumbstickUp = Buttons.LeftThumbstickUp;
            const Buttons LThumbstickDown = Buttons.LeftThumbstickDown;
            const Buttons LThumbstickLeft = Buttons.LeftThumbstickLeft;
            const Buttons LThumbstickRight = Buttons.LeftThumbstickRight;
            const Buttons DPadUp = Buttons.DPadUp;
            const Buttons DPadDown = Buttons.DPadDown;
            const Buttons DPadLeft = Buttons.DPadLeft;
            const Buttons DPadRight = Buttons.DPadRight;
            // ReSharper restore InconsistentNaming

            // Game buttons
            SetInputMappingPad(InputFunction.MainAction, A);
            SetInputMappingPad(InputFunction.AlternateAction, X);
            SetInputMappingPad(InputFunction.Kick, A);
            SetInputMappingPad(InputFunction.Reload, X);
            SetInputMappingPad(InputFunction.CommandMode, Y);
            // Fire and Aim sit on the triggers. As pad bindings they read as digital flags in
            // IsPressed but as the raw 0..1 pull in GetAnalogueState.
            SetInputMappingPad(InputFunction.Fire, RightTrigger);
            SetInputMappingPad(InputFunction.Aim, LeftTrigger);
            SetInputMappingPad(InputFunction.ControlPrevious, LeftBumper);
            SetInputMappingPad(InputFunction.ControlNext, RightBumper);
            SetInputMappingPad(InputFunction.EquipPrevious, DPadLeft);
            SetInputMappingPad(InputFunction.EquipNext, DPadRight);
            SetInputMappingPad(InputFunction.SpeechPrevious, DPadUp);
            SetInputMappingPad(InputFunction.SpeechNext, DPadDown);
            // Several functions share a button on purpose, such as DPadLeft for EquipPrevious and
            // RotateBuildingAntiClockwise. Which one reacts depends on which is queried first in a
            // frame, since querying captures the button.
            SetInputMappingPad(InputFunction.RotateBuildingAntiClockwise, DPadLeft);
            SetInputMappingPad(InputFunction.RotateBuildingClockwise, DPadRight);
            // Movement uses the left stick directions, which GetAnalogueState turns into a 0..1
            // strength per direction rather than an on/off value.
            SetInputMappingPad(InputFunction.MoveForward, LThumbstickUp);
            SetInputMappingPad(InputFunction.MoveBackward, LThumbstickDown);
            SetInputMappingPad(InputFunction.MoveLeft, LThumbstickLeft);
            SetInputMappingPad(InputFunction.MoveRight, LThumbstickRight);
            // The RotateCamera and Target sub-functions share the right stick directions. When
            // both are read in one frame with capture on, only the first query sees the stick.
            SetInputMappingPad(InputFunction.RotateCameraLeft, RThumbstickLeft);
            SetInputMappingPad(InputFunction.RotateCameraRight, RThumbstickRight);
            SetInputMappingPad(InputFunction.TargetLeft, RThumbstickLeft);
            SetInputMappingPad(InputFunction.TargetRight, RThumbstickRight);
            SetInputMappingPad(InputFunction.TargetHead, RThumbstickUp);
            SetInputMappingPad(InputFunction.TargetLegs, RThumbstickDown);
            // Sprint and CommandMode_Map both use the left stick click, and ControlPipCharacter
            // uses the right stick click. These are digital button flags, separate from the stick
            // directions.
            SetInputMappingPad(InputFunction.Sprint, LeftStick);
            SetInputMappingPad(InputFunction.ControlPipCharacter, RightStick);
            SetInputMappingPad(InputFunction.CommandMode_MoveFast, RightTrigger);
            SetInputMappingPad(InputFunction.CommandMode_Map, LeftStick);
            SetInputMappingPad(InputFunction.CommandMode_MainAction, A);
            SetInputMappingPad(InputFunction.CommandMode_AlternateAction, X);
            SetInputMappingPad(InputFunction.CommandMode_RotateCameraLeft, RThumbstickLeft);
            SetInputMappingPad(InputFunction.CommandMode_RotateCameraRight, RThumbstickRight);
            SetInputMappingPad(InputFunction.CommandMode_DecreasePlaySpeed, DPadDown);
            SetInputMappingPad(InputFunction.CommandMode_IncreasePlaySpeed, DPadUp);

            // Menu buttons
            SetInputMappingPad(InputFunction.Menu_MainAction, A);
            SetInputMappingPad(InputFunction.Menu_AlternateAction, X);
            SetInputMappingPad(InputFunction.Menu_Info, Y);
            SetInputMappingPad(InputFunction.Menu_Back, B);

            // Each menu direction gets the D-pad and the left stick. GetInputName names only the
            // first pad entry, so it shows the D-pad, which is added first.
            SetInputMappingPad(InputFunction.Menu_Up, DPadUp);
            SetInputMappingPad(InputFunction.Menu_Down, DPadDown);
            SetInputMappingPad(InputFunction.Menu_Left, DPadLeft);
            SetInputMappingPad(InputFunction.Menu_Right, DPadRight);
            // Menu directions get both the D-pad and the left stick because pad bindings
            // accumulate.
            SetInputMappingPad(InputFunction.Menu_Up, LThumbstickUp);
            SetInputMappingPad(InputFunction.Menu_Down, LThumbstickDown);
            SetInputMappingPad(InputFunction.Menu_Left, LThumbstickLeft);
            SetInputMappingPad(InputFunction.Menu_Right, LThumbstickRight);

            // With three pad bindings, GetAnalogueState for Menu_Increment returns the largest of
            // the D-pad (0 or 1) and the rightward deflection of both sticks. For example, max(0,
            // 0.3, 0.7) gives 0.7.
            SetInputMappingPad(InputFunction.Menu_Increment, DPadRight);
            SetInputMappingPad(InputFunction.Menu_Increment, LThumbstickRight);
            SetInputMappingPad(InputFunction.Menu_Increment, RThumbstickRight);
            // The bumpers and triggers give faster and fastest steps, mirrored for decrement
            // below.
            SetInputMappingPad(InputFunction.Menu_IncrementFaster, RightBumper);
            SetInputMappingPad(InputFunction.Menu_IncrementFastest, RightTrigger);
            SetInputMappingPad(InputFunction.Menu_Decrement, DPadLeft);
            SetInputMappingPad(InputFunction.Menu_Decrement, LThumbstickLeft);
            SetInputMappingPad(InputFunction.Menu_Decrement, RThumbstickLeft);
            SetInputMappingPad(InputFunction.Menu_DecrementFaster, LeftBumper);
            SetInputMappingPad(InputFunction.Menu_DecrementFastest, LeftTrigger);

            SetInputMappingPad(InputFunction.Menu_IncrementSortBy, DPadRight);
            SetInputMappingPad(InputFunction.Menu_DecrementSortBy, DPadLeft);
            SetInputMappingPad(InputFunction.Menu_SortAscending, DPadUp);
            SetInputMappingPad(InputFunction.Menu_SortDescending, DPadDown);

            SetInputMappingPad(InputFunction.Menu_CraftOption1, LeftBumper);
            SetInputMappingPad(InputFunction.Menu_CraftOption2, RightBumper);

            // Other game buttons
            SetInputMappingPad(InputFunction.TitleMenu, Buttons.Start);
            SetInputMappingPad(InputFunction.Inventory, Buttons.Back);

            // MapZoom_In and MapZoom_Out also get wheel bindings from the MapZoom cascade further
            // down. The two devices are stored separately, so both bindings remain.
            SetInputMappingPad(InputFunction.MapZoom_In, RThumbstickUp);
            SetInputMappingPad(InputFunction.MapZoom_Out, RThumbstickDown);

            SetInputMappingPad(InputFunction.TabLeft, LeftTrigger);
            SetInputMappingPad(InputFunction.TabRight, RightTrigger);

            // Debugger buttons
            SetInputMappingPad(InputFunction.DebugMenu, Buttons.Start);
            SetInputMappingPad(InputFunction.DebugMenuUp, DPadUp);
            SetInputMappingPad(InputFunction.DebugMenuDown, DPadDown);
            SetInputMappingPad(InputFunction.DebugMenuLeft, DPadLeft);
            SetInputMappingPad(InputFunction.DebugMenuRight, DPadRight);
            SetInputMappingPad(InputFunction.DebugMenuDecrement, LeftBumper);
            SetInputMappingPad(InputFunction.DebugMenuIncrement, RightBumper);
            SetInputMappingPad(InputFunction.DebugMenuClick, A);
            SetInputMappingPad(InputFunction.DebugMenuRightClick, B);

            // Keyboard mappings
            if (GameImpl.Instance.DefaultWASD)
            {
                // WASD
                SetInputMappingKey(InputFunction.MoveForward, Keys.W);
                SetInputMappingKey(InputFunction.MoveBackward, Keys.S);
                SetInputMappingKey(InputFunction.MoveLeft, Keys.A);
                SetInputMappingKey(InputFunction.MoveRight, Keys.D);
                // Kick shares Space with Menu_MainAction, and Sprint shares LeftShift with
                // CommandMode_MoveFast. Capture settles which one reacts in a frame.
                SetInputMappingKey(InputFunction.Kick, Keys.Space);
                SetInputMappingKey(InputFunction.Reload, Keys.R);
                SetInputMappingKey(InputFunction.Sprint, Keys.LeftShift);
                SetInputMappingKey(InputFunction.CommandMode, Keys.LeftControl);
                // These keys match the ones the Control cascade picks in its non-wheel branch, so
                // binding Control to a non-wheel mouse button restores the same pair.
                SetInputMappingKey(InputFunction.ControlPrevious, Keys.Q);
                SetInputMappingKey(InputFunction.ControlNext, Keys.E);
                // ControlFollowers has the same correspondence: T and Y here, and NumPad0 and
                // Decimal in the arrow layout, as in its cascade.
                SetInputMappingKey(InputFunction.ControlFollowersPrevious, Keys.T);
                SetInputMappingKey(InputFunction.ControlFollowersNext, Keys.Y);
                SetInputMappingKey(InputFunction.ControlPipCharacter, Keys.Tab);
                SetInputMappingKey(InputFunction.CommandMode_MoveFast, Keys.LeftShift);
                SetInputMappingKey(InputFunction.CommandMode_RotateCameraLeft, Keys.Z);
                SetInputMappingKey(InputFunction.CommandMode_RotateCameraRight, Keys.X);
                SetInputMappingKey(InputFunction.Menu_Up, Keys.W);
                SetInputMappingKey(InputFunction.Menu_Down, Keys.S);
                SetInputMappingKey(InputFunction.Menu_Left, Keys.A);
                SetInputMappingKey(InputFunction.Menu_Right, Keys.D);
                SetInputMappingKey(InputFunction.Menu_MainAction, Keys.Space);
                SetInputMappingKey(InputFunction.CommandMode_DecreasePlaySpeed, Keys.F);
                SetInputMappingKey(InputFunction.CommandMode_IncreasePlaySpeed, Keys.G);
            }
            else
            {
                // Arrow keys
                SetInputMappingKey(InputFunction.MoveForward, Keys.Up);
                SetInputMappingKey(InputFunction.MoveBackward, Keys.Down);
                SetInputMappingKey(InputFunction.MoveLeft, Keys.Left);
                SetInputMappingKey(InputFunction.MoveRight, Keys.Right);
                SetInputMappingKey(InputFunction.Kick, Keys.Enter);
                SetInputMappingKey(InputFunction.Reload, Keys.RightControl);
                SetInputMappingKey(InputFunction.Sprint, Keys.RightShift);
                SetInputMappingKey(InputFunction.CommandMode, Keys.End);
                SetInputMappingKey(InputFunction.ControlPrevious, Keys.Delete);
                SetInputMappingKey(InputFunction.ControlNext, Keys.PageDown);
                SetInputMappingKey(InputFunction.ControlFollowersPrevious, Keys.NumPad0);
                SetInputMappingKey(InputFunction.ControlFollowersNext, Keys.Decimal);
                SetInputMappingKey(InputFunction.ControlPipCharacter, Keys.Home);
                SetInputMappingKey(InputFunction.CommandMode_MoveFast, Keys.RightShift);
                SetInputMappingKey(InputFunction.CommandMode_RotateCameraLeft, Keys.Insert);
                SetInputMappingKey(InputFunction.CommandMode_RotateCameraRight, Keys.PageUp);
                // Play speed here uses OemMinus and OemPlus, the same keys the MapZoom cascade
                // assigns when MapZoom is bound to something other than the wheel.
                SetInputMappingKey(InputFunction.CommandMode_DecreasePlaySpeed, Keys.OemMinus);
                SetInputMappingKey(InputFunction.CommandMode_IncreasePlaySpeed, Keys.OemPlus);
                SetInputMappingKey(InputFunction.Menu_Up, Keys.Up);
                SetInputMappingKey(InputFunction.Menu_Down, Keys.Down);
                SetInputMappingKey(InputFunction.Menu_Left, Keys.Left);
                SetInputMappingKey(InputFunction.Menu_Right, Keys.Right);
                SetInputMappingKey(InputFunction.Menu_MainAction, Keys.Enter);
            }

            // Mouse mappings
            SetInputMappingMouseButton(InputFunction.MainAction, MouseButtons.Left);
            SetInputMappingMouseButton(InputFunction.AlternateAction, MouseButtons.Middle);
            SetInputMappingMouseButton(InputFunction.Fire, MouseButtons.Left);
            SetInputMappingMouseButton(InputFunction.Aim, MouseButtons.Right);
            // Equip, Speech, RotateCamera and Target cascade, binding their Previous/Next or
            // directional sub-functions to wheel or movement directions.
            SetInputMappingMouseButton(InputFunction.Equip, MouseButtons.Wheel);
            SetInputMappingMouseButton(InputFunction.Speech, MouseButtons.Wheel);
            // The RotateBuilding functions also keep DPadLeft and DPadRight from the pad section,
            // because pad lists are stored apart from the key.
            SetInputMappingKey(InputFunction.RotateBuildingAntiClockwise, Keys.OemComma);
            SetInputMappingKey(InputFunction.RotateBuildingClockwise, Keys.OemPeriod);
            // Move sets RotateCameraLeft and RotateCameraRight to horizontal mouse motion. Those
            // functions had no key, so nothing is overwritten, and their right stick bindings from
            // above stay.
            SetInputMappingMouseButton(InputFunction.RotateCamera, MouseButtons.Move);
            SetInputMappingMouseButton(InputFunction.Target, MouseButtons.Move);

            SetInputMappingMouseButton(InputFunction.CommandMode_MainAction, MouseButtons.Left);
            SetInputMappingMouseButton(InputFunction.CommandMode_AlternateAction, MouseButtons.Middle);
            
            SetInputMappingKey(InputFunction.Menu_Back, Keys.Escape);
            // Menu_Click and MainAction both read the left mouse button, so capture decides
            // whether the menu or the game takes a click in a given frame.
            SetInputMappingMouseButton(InputFunction.Menu_Click, MouseButtons.Left);
            // The Menu_Scroll cascade puts WheelUp and WheelDown on Menu_ScrollUp and
            // Menu_ScrollDown, which have no pad binding.
            SetInputMappingMouseButton(InputFunction.Menu_Scroll, MouseButtons.Wheel);

            SetInputMappingKey(InputFunction.TitleMenu, Keys.Escape);

            // Other game mappings
            SetInputMappingKey(InputFunction.Inventory, Keys.F1);
            SetInputMappingKey(InputFunction.Community, Keys.F2);
            SetInputMappingKey(InputFunction.Quests, Keys.F3);
            SetInputMappingKey(InputFunction.Map, Keys.F4);
            SetInputMappingKey(InputFunction.CheatMenu, Keys.F5);
            SetInputMappingKey(InputFunction.QuickSave, Keys.F9);
            SetInputMappingKey(InputFunction.QuickLoad, Keys.F11);
            // The MapZoom cascade gives MapZoom_In WheelUp and MapZoom_Out WheelDown, next to
            // their right stick pad bindings.
            SetInputMappingMouseButton(InputFunction.MapZoom, MouseButtons.Wheel);

            // Weapon mappings
            SetInputMappingKey(InputFunction.Weapon_Fists, Keys.Oem8);
            SetInputMappingKey(InputFunction.Weapon_Pistol, Keys.D1);
            SetInputMappingKey(InputFunction.Weapon_Shotgun, Keys.D2);
            SetInputMappingKey(InputFunction.Weapon_AssaultRifle, Keys.D3);
            SetInputMappingKey(InputFunction.Weapon_SniperRifle, Keys.D4);
            SetInputMappingKey(InputFunction.Weapon_RPG, Keys.D5);
            SetInputMappingKey(InputFunction.Weapon_MolotovCocktail, Keys.D6);
            SetInputMappingKey(InputFunction.Weapon_Toolbox, Keys.D7);
            SetInputMappingKey(InputFunction.Weapon_WateringCan, Keys.D8);
            SetInputMappingKey(InputFunction.Weapon_Corn, Keys.D9);
            SetInputMappingKey(InputFunction.Weapon_BrainScanner, Keys.D0);
        }

        /// <summary>
        /// Nothing in this class removes a single pad button. Only ClearInputMappings, reached
        /// through SetupDefaultInputMappings, empties the lists.
        /// </summary>
        public void SetInputMappingPad(InputFunction inputFunction, Buttons padButton)
        {
            // Calls append, so one function can hold several pad buttons, and any of them triggers
            // it. Repeating a call adds a duplicate entry.
            if (InputMappings[(int)inputFunction].PadButtons == null)
                InputMappings[(int)inputFunction].PadButtons = new List<Buttons>();
            
            InputMappings[(int)inputFunction].PadButtons.Add(padButton);
        }

        /// <summary>
        /// Overload used by the defaults. It leaves DefaultOverridden false.
        /// </summary>
        public void SetInputMappingKey(InputFunction inputFunction, Keys key)
        {
            SetInputMappingKey(inputFunction, key, false);
        }

        /// <summary>
        /// DefaultOverridden is written as given, so calling this with false after an override
        /// marks the slot as default again. Unlike the mouse setter, this one has no cascade.
        /// </summary>
        public void SetInputMappingKey(InputFunction inputFunction, Keys key, bool defaultOverridden)
        {
            // A function holds at most one key or one mouse button. Setting a key clears the mouse
            // binding, and setting a mouse button clears the key.
            InputMappings[(int)inputFunction].Key = key;
            InputMappings[(int)inputFunction].MouseButton = MouseButtons.None;
            InputMappings[(int)inputFunction].DefaultOverridden = defaultOverridden;
        }

        /// <summary>
        /// Overload used by the defaults. It passes DefaultOverridden as false, and the cascade
        /// hands the same value to the sub-functions.
        /// </summary>
        public void SetInputMappingMouseButton(InputFunction inputFunction, MouseButtons mouseButton)
        {
            SetInputMappingMouseButton(inputFunction, mouseButton, false);
        }

        /// <summary>
        /// The recursion is one level deep, because the sub-functions it writes, such as
        /// RotateCameraLeft or EquipNext, have no case in this switch. For a function outside the
        /// switch, like Fire, only its own slot changes.
        /// </summary>
        public void SetInputMappingMouseButton(InputFunction inputFunction, MouseButtons mouseButton, bool defaultOverridden)
        {
            InputMappings[(int) inputFunction].MouseButton = mouseButton;
            InputMappings[(int) inputFunction].Key = 0;
            InputMappings[(int)inputFunction].DefaultOverridden = defaultOverridden;

            // Aggregate bindings such as RotateCamera or Equip also rewrite their directional
            // sub-functions. A Move or Wheel binding maps them to mouse directions, and anything
            // else maps them to fixed keys. The defaultOverridden flag is passed through
            // unchanged.
            switch (inputFunction)
            {
                // Sub-inputs are mouse left/right movement by default
                case InputFunction.RotateCamera:
                {
                    // Only MouseButtons.Move selects mouse motion. Any other value, such as Left,
                    // leaves RotateCamera holding that button while the left and right turns fall
                    // back to NumPad4 and NumPad6.
                    if (mouseButton == MouseButtons.Move)
                    {
                        SetInputMappingMouseButton(InputFunction.RotateCameraLeft, MouseButtons.MoveLeft, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.RotateCameraRight, MouseButtons.MoveRight, defaultOverridden);
                    }
                    else
                    {
                        SetInputMappingKey(InputFunction.RotateCameraLeft, Keys.NumPad4, defaultOverridden);
                        SetInputMappingKey(InputFunction.RotateCameraRight, Keys.NumPad6, defaultOverridden);
                    }
                } break;

                case InputFunction.Target:
                {
                    // Target follows the same pattern with four directions. Its fallback keys
                    // overlap with RotateCamera on NumPad4 and NumPad6 and with Speech on NumPad8
                    // and NumPad2.
                    if (mouseButton == MouseButtons.Move)
                    {
                        SetInputMappingMouseButton(InputFunction.TargetLeft, MouseButtons.MoveLeft, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.TargetRight, MouseButtons.MoveRight, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.TargetHead, MouseButtons.MoveUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.TargetLegs, MouseButtons.MoveDown, defaultOverridden);
                    }
                    else
                    {
                        SetInputMappingKey(InputFunction.TargetLeft, Keys.NumPad4, defaultOverridden);
                        SetInputMappingKey(InputFunction.TargetRight, Keys.NumPad6, defaultOverridden);
                        SetInputMappingKey(InputFunction.TargetHead, Keys.NumPad8, defaultOverridden);
                        SetInputMappingKey(InputFunction.TargetLegs, Keys.NumPad2, defaultOverridden);
                    }
                } break;

                case InputFunction.Equip:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        // The wheel directions differ between functions: Equip maps WheelDown to
                        // Previous, while Speech, Control and the others map WheelUp to Previous.
                        SetInputMappingMouseButton(InputFunction.EquipPrevious, MouseButtons.WheelDown, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.EquipNext, MouseButtons.WheelUp, defaultOverridden);
                    }
                    else
                    {
                        // When Equip is bound to something other than the wheel, the bracket keys
                        // step through equipment.
                        SetInputMappingKey(InputFunction.EquipPrevious, Keys.OemOpenBrackets, defaultOverridden);
                        SetInputMappingKey(InputFunction.EquipNext, Keys.OemCloseBrackets, defaultOverridden);
                    }
                } break;

                case InputFunction.Speech:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        SetInputMappingMouseButton(InputFunction.SpeechPrevious, MouseButtons.WheelUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.SpeechNext, MouseButtons.WheelDown, defaultOverridden);
                    }
                    else
                    {
                        SetInputMappingKey(InputFunction.SpeechPrevious, Keys.NumPad8, defaultOverridden);
                        SetInputMappingKey(InputFunction.SpeechNext, Keys.NumPad2, defaultOverridden);
                    }
                } break;

                case InputFunction.Control:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        SetInputMappingMouseButton(InputFunction.ControlPrevious, MouseButtons.WheelUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.ControlNext, MouseButtons.WheelDown, defaultOverridden);
                    }
                    else
                    {
                        // The fallback keys follow the current keyboard layout and match what
                        // SetupDefaultInputMappings assigns: Q and E with DefaultWASD, Delete and
                        // PageDown otherwise.
                        SetInputMappingKey(InputFunction.ControlPrevious, GameImpl.Instance.DefaultWASD ? Keys.Q : Keys.Delete, defaultOverridden);
                        SetInputMappingKey(InputFunction.ControlNext, GameImpl.Instance.DefaultWASD ? Keys.E : Keys.PageDown, defaultOverridden);
                    }
                } break;

                case InputFunction.ControlFollowers:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        SetInputMappingMouseButton(InputFunction.ControlFollowersPrevious, MouseButtons.WheelUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.ControlFollowersNext, MouseButtons.WheelDown, defaultOverridden);
                    }
                    else
                    {
                        SetInputMappingKey(InputFunction.ControlFollowersPrevious, GameImpl.Instance.DefaultWASD ? Keys.T : Keys.NumPad0, defaultOverridden);
                        SetInputMappingKey(InputFunction.ControlFollowersNext, GameImpl.Instance.DefaultWASD ? Keys.Y : Keys.Decimal, defaultOverridden);
                    }
                } break;

                case InputFunction.Menu_Scroll:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        SetInputMappingMouseButton(InputFunction.Menu_ScrollUp, MouseButtons.WheelUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.Menu_ScrollDown, MouseButtons.WheelDown, defaultOverridden);
                    }
                    else
                    {
                        // In the arrow layout, PageUp and PageDown are also bound to
                        // CommandMode_RotateCameraRight and ControlNext, so capture order matters
                        // there too.
                        SetInputMappingKey(InputFunction.Menu_ScrollUp, Keys.PageUp, defaultOverridden);
                        SetInputMappingKey(InputFunction.Menu_ScrollDown, Keys.PageDown, defaultOverridden);
                    }
                } break;

                case InputFunction.MapZoom:
                {
                    if (mouseButton == MouseButtons.Wheel)
                    {
                        SetInputMappingMouseButton(InputFunction.MapZoom_In, MouseButtons.WheelUp, defaultOverridden);
                        SetInputMappingMouseButton(InputFunction.MapZoom_Out, MouseButtons.WheelDown, defaultOverridden);
                    }
                    else
                    {
                        SetInputMappingKey(InputFunction.MapZoom_In, Keys.OemPlus, defaultOverridden);
                        SetInputMappingKey(InputFunction.MapZoom_Out, Keys.OemMinus, defaultOverridden);
                    }
                } break;
            }
        }

        /// <summary>
        /// This writes both fields directly and does not cascade into sub-functions the way
        /// SetInputMappingMouseButton does.
        /// </summary>
        public void SetOverriddenInputMapping(OverriddenInput overriddenInput)
        {
            // The slot is marked before the bindings are written. The pad list is not touched, so
            // pad defaults stay active next to the overridden key or mouse button. Key and
            // MouseButton are copied as stored, so an override with both set keeps both, and
            // IsPressed checks them side by side.
            InputMappings[(int)overriddenInput.InputFunction].DefaultOverridden = true;
            InputMappings[(int)overriddenInput.InputFunction].MouseButton = overriddenInput.MouseButton;
            InputMappings[(int)overriddenInput.InputFunction].Key = overriddenInput.Key;
        }

        #endregion

        #region Monitor input state changes

        /// <summary>
        /// One slot per key code up to OemClear, the highest Keys value, so any Keys value indexes
        /// safely.
        /// </summary>
        public Input.Captured[] HandledKey = new Input.Captured[(int)Microsoft.Xna.Framework.Input.Keys.OemClear+1];
        /// <summary>
        /// HandledMouseButton is indexed by (int)MouseButtons, so every MouseButtons value used
        /// with the capture calls must be below 13 or the indexing throws.
        /// </summary>
        public Input.Captured[] HandledMouseButton = new Input.Captured[13];

        /// <summary>
        /// Update copies CurrentPadState into LastPadState before reading the pad, so
        /// IsPadButtonJustPressed compares two consecutive Updates.
        /// </summary>
        public GamePadState LastPadState = new GamePadState(), CurrentPadState = new GamePadState();
        /// <summary>
        /// Both pad fields are bit masks of Buttons flags. The ThisFrame mask is zeroed at the
        /// start of every Update, while the UntilReleased bits are cleared one by one as each
        /// button goes up.
        /// </summary>
        public int HandledPadButtonThisFrame = 0; //!< Button states are cleared after update (not particularly keen on this, but it's here)
        /// <summary>
        /// Unlike the ThisFrame mask, these bits persist across Updates. A disconnected pad, or
        /// CapturePadButton with None, wipes the whole mask at once.
        /// </summary>
        public int HandledPadButtonUntilReleased = 0;

        /// <summary>
        /// Update rotates these at its start, giving the previous and current frames that
        /// IsKeyJustPressed compares.
        /// </summary>
        public KeyboardState LastKeyboardState = new KeyboardState(), CurrentKeyboardState = new KeyboardState();

        /// <summary>
        /// Three readings are kept so that motion and wheel entries, which are themselves deltas,
        /// can be compared across two consecutive frames. Force-centring rewrites all three
        /// together.
        /// </summary>
        public MouseState SecondLastMouseState = new MouseState(), LastMouseState = new MouseState(), CurrentMouseState = new MouseState();
        /// <summary>
        /// True while Update is pinning the hardware cursor to the window centre. MouseOriginalPos
        /// holds where the cursor was when pinning began, so it can be put back.
        /// </summary>
        public bool MouseForceCentre = false;
        public Point MouseOriginalPos = new Point();

        /// <summary>
        /// Logical cursor position relative to the screen rect. OldCursorPos holds the previous
        /// Update's value, and pad mode during a session overwrites both with the viewport centre.
        /// </summary>
        public Vector2 OldCursorPos = new Vector2(), CursorPos = new Vector2();
        public float CursorPosX { get { return CursorPos.X; } }
        public float CursorPosY { get { return CursorPos.Y; } }
        /// <summary>
        /// True when the raw mouse reading lies inside the window's client size. It is set at the
        /// end of the mouse section of Update.
        /// </summary>
        public bool CursorInWindow = false;

        /// <summary>
        /// Starts at the first pad. Update moves it to another pad that presses a button while the
        /// current one has none pressed.
        /// </summary>
        public PlayerIndex PadIndex = PlayerIndex.One;
        /// <summary>
        /// Set to true by pad button activity and to false by key or mouse activity. In a frame
        /// with no activity it keeps its old value. Other code reads it through IsUsingPad.
        /// </summary>
        private bool _isUsingPad = false;

        /// <summary>
        /// The sections run keyboard, then mouse, then pad, and each can change the pad flag. When
        /// a key and a pad button are both down in one frame, the pad is checked last and wins.
        /// Queries made before this call in a frame see the previous frame's states and captures.
        /// </summary>
        public void Update()
        {
            bool oldIsUsingPad = _isUsingPad;

            #region Keyboard

            LastKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();

            // A ThisFrame capture lasts for one Update only. An UntilReleased capture lasts until
            // the key reads up. Any key down switches the input mode away from the pad.
            for (int i=0; i<HandledKey.Length; ++i)
            {
                switch (HandledKey[i])
                {
                    case Input.Captured.ThisFrame:
                    {
                        HandledKey[i] = Input.Captured.None;
                    } break;

                    case Input.Captured.UntilReleased:
                    {
                        if (CurrentKeyboardState.IsKeyUp((Keys)i))
                        {
                            HandledKey[i] = Input.Captured.None;
                        }
                    } break;
                }

                // Every key code is tested, not only bound ones, so pressing an unbound key still
                // switches the input mode to keyboard.
                if (CurrentKeyboardState.IsKeyDown((Keys)i))
                {
                    _isUsingPad = false;
                }
            }

            #endregion
                 
            #region Mouse

            // The oldest reading is dropped and a fresh one is read. Force-centring below may then
            // rewrite all three.
            SecondLastMouseState = LastMouseState;
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            // Walks every mouse code up to the array size, casting the index to MouseButtons.
            // Codes that GetMouseButtonState has no case for read as 0 and never change the mode.
            for (int i=0; i<HandledMouseButton.Length; ++i)
            {
                switch (HandledMouseButton[i])
                {
                    case Input.Captured.ThisFrame:
                    {
                        HandledMouseButton[i] = Input.Captured.None;
                    } break;

                    // For a real button, an UntilReleased capture ends once the button reads up in
                    // the current state.
                    case Input.Captured.UntilReleased:
                    {
                        // Movement and wheel entries count as released when their value this frame
                        // is zero, meaning no motion.
                        if (GetMouseButtonState(CurrentMouseState, LastMouseState, (MouseButtons)i, false) == 0.0f)
                        {
                            HandledMouseButton[i] = Input.Captured.None;
                        }
                    } break;
                }

                // Any mouse activity, including plain movement or a wheel turn, switches the mode
                // away from the pad.
                if (GetMouseButtonState(CurrentMouseState, LastMouseState, (MouseButtons)i, false) != 0.0f)
                {
                    _isUsingPad = false;
                }
            }

            {
                // The mouse is clipped only while the game window is active, a session is running,
                // no full-screen info screen or notification is up, the editor is off, and no
                // exception is waiting to be handled.
                bool shouldClipOrForceCentreMouse =
                    GameImpl.Instance.IsActive &&
                    GameImpl.Instance.GetState() == GameState.RunningSession &&
                        !Session.Instance.Hud.InfoScreen.ActiveAndFullyTransitionedIn &&
                        !Session.Instance.Hud.NotificationManager.IsDisplayingNotification() &&
                        !Session.Instance.Editor &&
                        GameImpl.Instance.ExceptionToHandle == null;

                // SetCursorClip runs on every Update with the current decision, so the clip is set
                // or removed each frame. The && chain reaches Session.Instance only once the state
                // is RunningSession.
                SetCursorClip(shouldClipOrForceCentreMouse);

                // The window size drives both the centre point and the CursorInWindow test, while
                // CursorPos uses the screen rect instead.
                Point windowSize = GameImpl.Instance.GetWindowSizeInt();

                // Jam the cursor back into the middle of the screen forcibly
                bool forceReset = false;
                // Force-centring additionally needs the fly camera off and no cheat menu, so
                // clipping can be active without centring.
                if (shouldClipOrForceCentreMouse && !Session.Instance.GameCamera.FlyCam && Session.Instance.CheatMenu == null)
                {
                    // The pre-centring position is recorded only when centring starts, so it can
                    // be restored when centring stops.
                    if (MouseForceCentre == false)
                    {
                        MouseOriginalPos = new Point(CurrentMouseState.X, CurrentMouseState.Y);
                        MouseForceCentre = true;
                    }

                    // The halves use integer division, so a 1280 by 720 window pins the cursor to
                    // (640, 360).
                    Point middleOfWindow = new Point(windowSize.X / 2, windowSize.Y / 2);
                    Mouse.SetPosition(middleOfWindow.X, middleOfWindow.Y);

                    // The offset is measured from this frame's reading, taken before SetPosition.
                    // The position set now shows up in the next GetState.
                    int diffX = middleOfWindow.X - CurrentMouseState.X;
                    int diffY = middleOfWindow.Y - CurrentMouseState.Y;

                    // Also move the recorded mouse positions by the same amount, so we
                    // don't get a ton of mouse movement as a side-effect
                    SecondLastMouseState = new MouseState(
                        SecondLastMouseState.X + diffX, SecondLastMouseState.Y + diffY,
                        SecondLastMouseState.ScrollWheelValue, SecondLastMouseState.LeftButton,
                        SecondLastMouseState.MiddleButton, SecondLastMouseState.RightButton,
                        SecondLastMouseState.XButton1, SecondLastMouseState.XButton2);

                    // Worked case: a reading of (700, 400) against the centre (640, 360) gives a
                    // diff of (-60, -40). Shifting all three states keeps the last-to-current
                    // delta of the movement and places CurrentMouseState at the centre, where the
                    // next reading will start.
                    LastMouseState = new MouseState(
                        LastMouseState.X + diffX, LastMouseState.Y + diffY,
                        LastMouseState.ScrollWheelValue, LastMouseState.LeftButton, LastMouseState.MiddleButton,
                        LastMouseState.RightButton, LastMouseState.XButton1, LastMouseState.XButton2);

                    // Button and wheel values are carried over unchanged, so the shift does not
                    // affect clicks or scrolling.
                    CurrentMouseState = new MouseState(
                        CurrentMouseState.X + diffX, CurrentMouseState.Y + diffY,
                        CurrentMouseState.ScrollWheelValue, CurrentMouseState.LeftButton, CurrentMouseState.MiddleButton,
                        CurrentMouseState.RightButton, CurrentMouseState.XButton1, CurrentMouseState.XButton2);
                }
                else
                {
                    if (MouseForceCentre == true)
                    {
                        // The hardware cursor returns to where it was when pinning began, rather
                        // than staying at the centre.
                        Mouse.SetPosition(MouseOriginalPos.X, MouseOriginalPos.Y);

                        // Also reset the recorded mouse positions we care about, so we don't get a big jump
                        SecondLastMouseState = new MouseState(
                            MouseOriginalPos.X, MouseOriginalPos.Y,
                            SecondLastMouseState.ScrollWheelValue, SecondLastMouseState.LeftButton,
                            SecondLastMouseState.MiddleButton, SecondLastMouseState.RightButton,
                            SecondLastMouseState.XButton1, SecondLastMouseState.XButton2);

                        LastMouseState = new MouseState(
                            MouseOriginalPos.X, MouseOriginalPos.Y,
                            LastMouseState.ScrollWheelValue, LastMouseState.LeftButton, LastMouseState.MiddleButton,
                            LastMouseState.RightButton, LastMouseState.XButton1, LastMouseState.XButton2);

                        CurrentMouseState = new MouseState(
                            MouseOriginalPos.X, MouseOriginalPos.Y,
                            CurrentMouseState.ScrollWheelValue, CurrentMouseState.LeftButton, CurrentMouseState.MiddleButton,
                            CurrentMouseState.RightButton, CurrentMouseState.XButton1, CurrentMouseState.XButton2);

                        // Clearing the flag makes the next pinning record a fresh original
                        // position. forceReset suppresses this frame's cursor delta below.
                        MouseForceCentre = false;
                        forceReset = true;
                    }
                }

                // GetScreenRect gives the drawable area inside the window. Clamping against it
                // keeps CursorPos within that area even when the raw mouse is outside it.
                Rectangle screenSpaceRect = GameImpl.Instance.GetScreenRect();

                // Saved before recomputing, so the pair gives this frame's logical cursor motion.
                OldCursorPos = CursorPos;
                // The cursor is converted into coordinates relative to the screen rect and clamped
                // to [0, Width] and [0, Height]. The right and bottom edges are inclusive.
                CursorPos.X = MathUtil.Clamp(CurrentMouseState.X - screenSpaceRect.X, 0, screenSpaceRect.Width);
                // Example: with a screen rect at (80, 0) and a width of 1120, a raw X of 50 gives
                // 50 - 80 = -30, which clamps to 0. A raw X of 1300 gives 1220, which clamps to
                // 1120.
                CursorPos.Y = MathUtil.Clamp(CurrentMouseState.Y - screenSpaceRect.Y, 0, screenSpaceRect.Height);

                // OldCursorPos is set equal to CursorPos so that code reading the difference
                // between them sees no movement on the frame the mouse is restored.
                if (forceReset == true)
                {
                    // Also avoid an unnecessary cursor movement when the mouse is forcibly snapped back to the centre
                    OldCursorPos = CursorPos;
                }
                
                // This checks the raw mouse position against the whole window, not against the
                // screen rect used above.
                CursorInWindow = 
                    CurrentMouseState.X >= 0 && 
                    CurrentMouseState.Y >= 0 && 
                    CurrentMouseState.X < windowSize.X && 
                    CurrentMouseState.Y < windowSize.Y;
            }

            #endregion

            #region GamePad

            LastPadState = CurrentPadState;

            // GamePadDeadZone.None returns raw stick values with no dead-zone filtering by the
            // framework, so small resting offsets reach GetPadStateAnalogue unchanged.
            CurrentPadState = GamePad.GetState(PadIndex, GamePadDeadZone.None);

            // If no controller is using this index, try to find one that is
            if (!IsAnyButtonPressed(CurrentPadState))
            {
                // The scan does not stop at the first hit, so if several other pads have a button
                // down, the highest index found wins. If none do, PadIndex and the empty reading
                // stay as they are.
                for (int i=0; i<4; ++i)
                {
                    PlayerIndex tempIndex = (PlayerIndex)i;
                    if (tempIndex != PadIndex)
                    {
                        GamePadState tempState = GamePad.GetState(tempIndex, GamePadDeadZone.None);
                        if (IsAnyButtonPressed(tempState))
                        {
                            PadIndex = tempIndex;
                            CurrentPadState = tempState;
                        }
                    }
                }
            }

            HandledPadButtonThisFrame = 0;

            if (CurrentPadState.IsConnected)
            {
                // We must have some buttons enabled for the game to work (can't use mouse), so if you let go of the button we're holding handling until released, it must be over
                // But otherwise - check
                for (int i = 0; i < sizeof(int) * 8; ++i)
                {
                    // One bit per pass, so i = 3 gives 8. At i = 31 the shift gives int.MinValue,
                    // and the masks still work bit for bit.
                    int toCheck = 1 << i;
                    if ((HandledPadButtonUntilReleased & toCheck) != 0 && CurrentPadState.IsButtonUp((Buttons)toCheck))
                    {
                        HandledPadButtonUntilReleased &= ~toCheck;
                    }

                    // Any held button flag puts the input into pad mode, even one with no binding.
                    if (CurrentPadState.IsButtonDown((Buttons)toCheck))
                    {
                        _isUsingPad = true;
                    }
                }
            }
            else
            {
                // A disconnected pad drops every held capture and hands input back to the keyboard
                // and mouse. The ThisFrame mask was already zeroed above.
                HandledPadButtonUntilReleased = 0;
                _isUsingPad = false;
            }

            #endregion

            // If the player starts messing around with the thumbsticks, put the cursor relatively near the player and HUD (trying to go through all the cases where you'd want to do this we'd go mad)
            if (_isUsingPad && GameImpl.Instance.GetState() == GameState.RunningSession && !Session.Instance.Hud.InfoScreen.ActiveAndFullyTransitionedIn)
            {
                // This runs on every Update while the condition holds, so it overwrites the
                // mouse-derived CursorPos from above. Setting OldCursorPos as well keeps the frame
                // free of cursor motion. The size comes from Session.MainViewport, not from the
                // screen rect used for the mouse.
                OldCursorPos.X = CursorPos.X = Session.MainViewport.Width / 2;
                OldCursorPos.Y = CursorPos.Y = Session.MainViewport.Height / 2;
            }

            // The font mode is refreshed only when the input mode flips, not on every frame.
            if (oldIsUsingPad != _isUsingPad)
            {
                GameImpl.Instance.OnFontModeChanged();
            }
        }

        /// <summary>
        /// The state must be connected and have at least one button flag down. Stick or trigger
        /// movement that maps to no button flag is not counted.
        /// </summary>
        private static bool IsAnyButtonPressed(GamePadState state)
        {
            if (state.IsConnected)
            {
                // Returns on the first of the 32 single-bit values that reads down.
                for (int i = 0; i < sizeof(int) * 8; ++i)
                {
                    int toCheck = 1 << i;
                    if (state.IsButtonDown((Buttons)toCheck))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called from Update every frame, and it can also be called directly. A false argument
        /// lifts the clip. It uses the Windows Forms cursor clip, which confines the pointer to a
        /// desktop rectangle.
        /// </summary>
        public void SetCursorClip(bool clip)
        {
            if (clip)
            {
                Rectangle windowRect = GameImpl.Instance.Window.ClientBounds;
                Rectangle screenRect = GameImpl.Instance.GetScreenRect();
                // The client bounds are in desktop coordinates and the screen rect is an offset
                // inside the client area, so adding the two gives the clip in desktop space.
                System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(windowRect.X+screenRect.X, windowRect.Y+screenRect.Y, screenRect.Width, screenRect.Height);
            }
            else
            {
                // An empty rectangle removes the clip entirely.
                System.Windows.Forms.Cursor.Clip = System.Drawing.Rectangle.Empty;
            }
        }

        /// <summary>
        /// btn is used as a bit mask, so a combined Buttons value captures each of its bits at
        /// once.
        /// </summary>
        public void CapturePadButton(Buttons btn, Input.Captured captureType)
        {
            switch (captureType)
            {
                // None clears every pad capture, not just the given button.
                case Input.Captured.None:
                {
                    HandledPadButtonThisFrame = 0;
                    HandledPadButtonUntilReleased = 0;
                } break;

                // ThisFrame and UntilReleased are kept mutually exclusive for the given bits, so
                // setting one clears the other.
                case Input.Captured.ThisFrame:
                {
                    HandledPadButtonThisFrame |= (int)btn;
                    HandledPadButtonUntilReleased &= ~(int)btn;
                } break;

                case Input.Captured.UntilReleased:
                {
                    HandledPadButtonThisFrame &= ~(int)btn;
                    HandledPadButtonUntilReleased |= (int)btn;
                } break;
            }
        }

        /// <summary>
        /// Shorthand that captures. Pass false to the other overload to read the button without
        /// consuming it.
        /// </summary>
        public bool IsPadButtonPressed(Buttons btn)
        {
            return IsPadButtonPressed(btn, true);
        }

        /// <summary>
        /// The query captures the button whether or not it is down. Any later query this frame for
        /// the same button returns false.
        /// </summary>
        public bool IsPadButtonPressed(Buttons btn, bool capture)
        {
            // If either mask holds any bit of btn, the button reads as released. For example,
            // after an UntilReleased capture of A, A reads false until Update sees it come up.
            if (((HandledPadButtonUntilReleased | HandledPadButtonThisFrame) & (int)btn) == 0)
            {
                if (capture)
                    HandledPadButtonThisFrame |= (int)btn;
                
                return CurrentPadState.IsButtonDown(btn);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shorthand that captures. The capture blocks the rest of this frame, and on a fresh press
        /// it blocks the rest of the hold.
        /// </summary>
        public bool IsPadButtonJustPressed(Buttons btn)
        {
            return IsPadButtonJustPressed(btn, true);
        }

        /// <summary>
        /// A press counts only on the frame the button goes from up in LastPadState to down now.
        /// With capture off nothing is recorded, so repeated calls in that frame keep returning
        /// true.
        /// </summary>
        public bool IsPadButtonJustPressed(Buttons btn, bool capture)
        {
            if (((HandledPadButtonUntilReleased | HandledPadButtonThisFrame) & (int)btn) == 0)
            {
                if(capture)
                    HandledPadButtonThisFrame |= (int)btn;
                
                // A just-press promotes the capture to UntilReleased, so holding the button
                // reports it only once.
                if (CurrentPadState.IsButtonDown(btn) && LastPadState.IsButtonUp(btn))
                {
                    if(capture) 
                        HandledPadButtonUntilReleased |= (int)btn;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shorthand that captures. The result is in 0..1 and is 0 whenever the button is captured.
        /// </summary>
        public float GetPadStateAnalogue(Buttons btn, bool rejectPerpendicularInputs)
        {
            return GetPadStateAnalogue(btn, rejectPerpendicularInputs, true);
        }

        /// <summary>
        /// Stick directions give the deflection along one half-axis, triggers give the raw pull,
        /// and other buttons give 1 or 0. Example with the left stick at (0.3, 0.8): with rejection
        /// on, LeftThumbstickUp gives 0.8 and LeftThumbstickRight gives 0, because the Y axis
        /// dominates. With rejection off, Right gives 0.3.
        /// </summary>
        public float GetPadStateAnalogue(Buttons btn, bool rejectPerpendicularInputs, bool capture)
        {
            if (((HandledPadButtonUntilReleased | HandledPadButtonThisFrame) & (int)btn) == 0)
            {
                if (capture)
                    HandledPadButtonThisFrame |= (int)btn;

                GamePadThumbSticks thumbSticks = CurrentPadState.ThumbSticks;
                Vector2 leftThumb = thumbSticks.Left;
                Vector2 rightThumb = CurrentPadState.ThumbSticks.Right;
                switch (btn)
                {
                    case Buttons.LeftThumbstickUp:
                    {
                        // With rejection on, a diagonal only counts toward the dominant axis. An
                        // exact 45-degree input counts for both axes.
                        if (rejectPerpendicularInputs == false || Math.Abs(leftThumb.X) <= Math.Abs(leftThumb.Y))
                            return Math.Max(0.0f, leftThumb.Y);
                        else
                            return 0.0f;
                    }
                    case Buttons.LeftThumbstickDown:
                    {
                        // Down negates Y, so a stick pushed up gives a negative value here and
                        // Math.Max returns 0.
                        if (rejectPerpendicularInputs == false || Math.Abs(leftThumb.X) <= Math.Abs(leftThumb.Y))
                            return Math.Max(0.0f, -leftThumb.Y);
                        else
                            return 0.0f;
                    }
                    case Buttons.LeftThumbstickLeft:
                    {
                        // Left and right use X, with the dominance test the other way round: Y
                        // must not exceed X.
                        if (rejectPerpendicularInputs == false || Math.Abs(leftThumb.Y) <= Math.Abs(leftThumb.X))
                            return Math.Max(0.0f, -leftThumb.X);
                        else
                            return 0.0f;
                    }
                    case Buttons.LeftThumbstickRight:
                    {
                        if (rejectPerpendicularInputs == false || Math.Abs(leftThumb.Y) <= Math.Abs(leftThumb.X))
                            return Math.Max(0.0f, leftThumb.X);
                        else
                            return 0.0f;
                    }
                    case Buttons.RightThumbstickUp:
                    {
                        if (rejectPerpendicularInputs == false || Math.Abs(rightThumb.X) <= Math.Abs(rightThumb.Y))
                            return Math.Max(0.0f, rightThumb.Y);
                        else
                            return 0.0f;
                    }
                    case Buttons.RightThumbstickDown:
                    {
                        if (rejectPerpendicularInputs == false || Math.Abs(rightThumb.X) <= Math.Abs(rightThumb.Y))
                            return Math.Max(0.0f, -rightThumb.Y);
                        else
                            return 0.0f;
                    }
                    case Buttons.RightThumbstickLeft:
                    {
                        if (rejectPerpendicularInputs == false || Math.Abs(rightThumb.Y) <= Math.Abs(rightThumb.X))
                            return Math.Max(0.0f, -rightThumb.X);
                        else
                            return 0.0f;
                    }
                    case Buttons.RightThumbstickRight:
                    {
                        if (rejectPerpendicularInputs == false || Math.Abs(rightThumb.Y) <= Math.Abs(rightThumb.X))
                            return Math.Max(0.0f, rightThumb.X);
                        else
                            return 0.0f;
                    }
                    // Triggers are returned as raw values from 0 to 1. TriggerPressedThreshold is
                    // not applied here.
                    case Buttons.LeftTrigger:
                    {
                        GamePadTriggers triggers = CurrentPadState.Triggers;
                        return triggers.Left;
                    }
                    case Buttons.RightTrigger:
                    {
                        return CurrentPadState.Triggers.Right;
                    }
                    // Face buttons, bumpers, the D-pad and stick clicks land here and read as a
                    // digital 1 or 0.
                    default:
                    {
                        if (CurrentPadState.IsButtonDown(btn))
                            return 1.0f;
                        else
                            return 0.0f;
                    }
                }
            }
            else
            {
                return 0.0f;
            }
        }

        #endregion

        #region Keyboard 

        /// <summary>
        /// The key code indexes HandledKey directly, and that array has a slot for every Keys
        /// value.
        /// </summary>
        public void CaptureKey(Keys key, Captured captureType)
        {
            // Any captureType, including None, overwrites the previous state, so None releases a
            // capture.
            HandledKey[(int) key] = captureType;
        }

        /// <summary>
        /// Keyboard version of the pad query. A captured key reads false, and a query with capture
        /// marks the key ThisFrame.
        /// </summary>
        public bool IsKeyPressed(Keys key, bool capture = true)
        {
            if (HandledKey[(int)key] == Input.Captured.None)
            {
                if(capture)
                    HandledKey[(int) key] = Input.Captured.ThisFrame;

                // The capture is recorded before the key state is read, so even a key that is up
                // is consumed for this frame.
                return CurrentKeyboardState.IsKeyDown(key);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the two keyboard readings that Update rotated. After a fresh press the capture
        /// is UntilReleased, so a held key reads false until it is let go and the next Update
        /// clears the capture.
        /// </summary>
        public bool IsKeyJustPressed(Keys key, bool capture = true)
        {
            if (HandledKey[(int)key] == Input.Captured.None)
            {
                if(capture)
                    HandledKey[(int) key] = Input.Captured.ThisFrame;

                // A just-pressed key is held as UntilReleased, so it fires once per physical
                // press.
                if (CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key))
                {
                    if(capture)
                        HandledKey[(int)key] = Input.Captured.UntilReleased;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keys have no partial state, so this returns exactly 1 or 0. GetAnalogueState can then
        /// mix keys with sticks through Math.Max.
        /// </summary>
        public float GetKeyStateAnalogue(Keys key, bool capture = true)
        {
            if (HandledKey[(int)key] == Input.Captured.None)
            {
                if(capture)
                    HandledKey[(int) key] = Input.Captured.ThisFrame;

                if (CurrentKeyboardState.IsKeyDown(key))
                    return 1.0f;
                else
                    return 0.0f;
            }
            else
            {
                return 0.0f;
            }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// A pure read of two given states. Buttons use only the first state, while wheel and
        /// motion entries use the difference between the two. Update, the query methods and
        /// IsMouseButtonJustPressed pass different pairs of the three stored readings.
        /// </summary>
        private float GetMouseButtonState(MouseState mouseState, MouseState prevMouseState, MouseButtons mouseButton, bool rejectPerpendicularInputs, bool capture=true)
        {
            int diffX = mouseState.X - prevMouseState.X;
            int diffY = mouseState.Y - prevMouseState.Y;
            switch (mouseButton)
            {
                case MouseButtons.Left:
                {
                    if (mouseState.LeftButton == ButtonState.Pressed)
                        return 1.0f;
                    else
                        return 0.0f;
                }
                case MouseButtons.Right:
                {
                    if (mouseState.RightButton == ButtonState.Pressed)
                        return 1.0f;
                    else
                        return 0.0f;
                }
                case MouseButtons.Middle:
                {
                    if (mouseState.MiddleButton == ButtonState.Pressed)
                        return 1.0f;
                    else
                        return 0.0f;
                }
                // Extra1 and Extra2 read the side buttons XButton1 and XButton2.
                case MouseButtons.Extra1:
                {
                    if (mouseState.XButton1 == ButtonState.Pressed)
                        return 1.0f;
                    else
                        return 0.0f;
                }
                case MouseButtons.Extra2:
                {
                    if (mouseState.XButton2 == ButtonState.Pressed)
                        return 1.0f;
                    else
                        return 0.0f;
                }
                case MouseButtons.WheelUp:
                {
                    // Each notch is scaled and clamped into the 0..1 range. With sensitivity 0.1,
                    // a wheel delta of 120 gives 12, which clamps to 1. A reverse turn gives a
                    // negative value, which clamps to 0.
                    return MathHelper.Clamp((mouseState.ScrollWheelValue - prevMouseState.ScrollWheelValue) * MouseWheelSensitivity, 0.0f, 1.0f);
                }
                case MouseButtons.WheelDown:
                {
                    // Mirror of WheelUp: a change of -120 becomes 120 here, and 120 times 0.1 is
                    // 12, which clamps to 1.
                    return MathHelper.Clamp((prevMouseState.ScrollWheelValue - mouseState.ScrollWheelValue) * MouseWheelSensitivity, 0.0f, 1.0f);
                }
                case MouseButtons.MoveUp:
                {
                    // Screen Y grows downward, so upward motion has a negative diffY and is
                    // negated. With sensitivity 0.01, a 50-pixel move gives 0.5, and any move of
                    // 100 pixels or more gives 1.
                    if(rejectPerpendicularInputs == false || Math.Abs(diffX) <= Math.Abs(diffY))
                        return MathHelper.Clamp(-(float)diffY * MouseSensitivity, 0.0f, 1.0f);
                    else
                        return 0.0f;
                }
                case MouseButtons.MoveDown:
                {
                    // A 30-pixel move down gives 0.3. With rejection on, a move of (40, 30) gives
                    // 0 here because the horizontal motion dominates.
                    if(rejectPerpendicularInputs == false || Math.Abs(diffX) <= Math.Abs(diffY))
                        return MathHelper.Clamp((float)diffY * MouseSensitivity, 0.0f, 1.0f);
                    else
                        return 0.0f;
                }
                case MouseButtons.MoveLeft:
                {
                    // Left negates X, so a move of (-40, 10) gives 0.4 here. With rejection on,
                    // MoveDown reads 0 for that move instead of 0.1.
                    if(rejectPerpendicularInputs == false || Math.Abs(diffY) <= Math.Abs(diffX))
                        return MathHelper.Clamp(-(float)diffX * MouseSensitivity, 0.0f, 1.0f);
                    else
                        return 0.0f;
                }
                case MouseButtons.MoveRight:
                {
                    if(rejectPerpendicularInputs == false || Math.Abs(diffY) <= Math.Abs(diffX))
                        return MathHelper.Clamp((float)diffX * MouseSensitivity, 0.0f, 1.0f);
                    else
                        return 0.0f;
                }
            }

            // Buttons with no case here, such as None or the aggregate Move and Wheel, always read
            // as 0.
            return 0.0f;
        }

        /// <summary>
        /// The slot is overwritten with whatever state is given, so None releases a capture. The
        /// enum value indexes the array directly.
        /// </summary>
        public void CaptureMouseButton(MouseButtons mouseButton, Input.Captured captureType)
        {
            HandledMouseButton[(int)mouseButton] = captureType;
        }

        /// <summary>
        /// For motion and wheel entries, any nonzero value counts, so any movement in that
        /// direction since the last reading reads as pressed.
        /// </summary>
        public bool IsMouseButtonPressed(MouseButtons mouseButton, bool capture=true)
        {
            if (HandledMouseButton[(int)mouseButton] == Input.Captured.None)
            {
                if(capture)
                    HandledMouseButton[(int) mouseButton] = Input.Captured.ThisFrame;

                return GetMouseButtonState(CurrentMouseState, LastMouseState, mouseButton, false) != 0.0f;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// For a plain button, the older pair checks that it was up a frame ago. For motion, it
        /// requires a still frame before the movement, so continuous motion reports just-pressed
        /// once, at its start.
        /// </summary>
        public bool IsMouseButtonJustPressed(MouseButtons mouseButton, bool capture=true)
        {
            if (HandledMouseButton[(int)mouseButton] == Input.Captured.None)
            {
                if(capture)
                    HandledMouseButton[(int) mouseButton] = Input.Captured.ThisFrame;

                // A just-press needs the button active this frame and inactive in the frame
                // before. The previous frame is read as LastMouseState against
                // SecondLastMouseState, which is why three mouse states are kept.
                if (GetMouseButtonState(CurrentMouseState, LastMouseState, mouseButton, false) != 0.0f &&
                    GetMouseButtonState(LastMouseState, SecondLastMouseState, mouseButton, false) == 0.0f)
                {
                    if(capture)
                        HandledMouseButton[(int) mouseButton] = Input.Captured.UntilReleased;
                    
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the clamped 0..1 value from GetMouseButtonState, or 0 while captured.
        /// rejectPerpendicularInputs matters only for the four motion entries.
        /// </summary>
        public float GetMouseStateAnalogue(MouseButtons mouseButton, bool rejectPerpendicularInputs, bool capture=true)
        {
            if (HandledMouseButton[(int)mouseButton] == Input.Captured.None)
            {
                if(capture)
                    HandledMouseButton[(int) mouseButton] = Input.Captured.ThisFrame;

                return GetMouseButtonState(CurrentMouseState, LastMouseState, mouseButton, rejectPerpendicularInputs);
            }
            else
            {
                return 0.0f;
            }
        }

        #endregion

        #region Input Functions and Mapping

        /// <summary>
        /// Shorthand that captures, for the function-level query.
        /// </summary>
        public bool IsPressed(InputFunction inputFunction)
        {
            return IsPressed(inputFunction, true);
        }

        public bool IsPressed(InputFunction inputFunction, bool capture)
        {
            // The results are OR-accumulated, so one pressed binding is enough, and a captured
            // binding simply contributes false.
            bool any = false;
            if (InputMappings[(int) inputFunction].PadButtons != null)
            {
                // Every mapped button is queried, so each one is captured even after an earlier
                // button has already matched.
                foreach (Buttons button in InputMappings[(int) inputFunction].PadButtons)
                {
                    any |= IsPadButtonPressed(button, capture);
                }
            }

            // While the pad is in use, keyboard and mouse bindings are ignored. Pad bindings are
            // always checked, even when the keyboard is active.
            if (_isUsingPad == false)
            {
                // Key 0 and MouseButtons.None mark an empty slot and are skipped.
                if (InputMappings[(int) inputFunction].Key != 0)
                    any |= IsKeyPressed(InputMappings[(int) inputFunction].Key, capture);

                if (InputMappings[(int) inputFunction].MouseButton != MouseButtons.None)
                    any |= IsMouseButtonPressed(InputMappings[(int) inputFunction].MouseButton, capture);
            }
            
            return any;
        }

        public bool IsJustPressed(InputFunction inputFunction)
        {
            return IsJustPressed(inputFunction, true);
        }

        /// <summary>
        /// Same shape as IsPressed, but with per-device just-pressed tests. A fresh press on one
        /// binding marks that binding UntilReleased and leaves the others at ThisFrame.
        /// </summary>
        public bool IsJustPressed(InputFunction inputFunction, bool capture)
        {
            bool any = false;
            if (InputMappings[(int) inputFunction].PadButtons != null)
            {
                foreach (Buttons button in InputMappings[(int) inputFunction].PadButtons)
                {
                    any |= IsPadButtonJustPressed(button, capture);
                }
            }

            // Keyboard and mouse are read only outside pad mode, so a fresh key press in the same
            // frame as a held pad button is not reported.
            if (_isUsingPad == false)
            {
                if (InputMappings[(int) inputFunction].Key != 0)
                    any |= IsKeyJustPressed(InputMappings[(int) inputFunction].Key, capture);

                if (InputMappings[(int) inputFunction].MouseButton != MouseButtons.None)
                    any |= IsMouseButtonJustPressed(InputMappings[(int) inputFunction].MouseButton, capture);
            }

            return any;
        }
        
        /// <summary>
        /// Perpendicular rejection is off by default, so diagonal stick or mouse input feeds both
        /// axes.
        /// </summary>
        public float GetAnalogueState(InputFunction inputFunction)
        {
            return GetAnalogueState(inputFunction, false, true);
        }

        public float GetAnalogueState(InputFunction inputFunction, bool rejectPerpendicularInputs)
        {
            return GetAnalogueState(inputFunction, rejectPerpendicularInputs, true);
        }

        /// <summary>
        /// Example in the WASD layout: MoveRight with the left stick 0.4 to the right and the D key
        /// held reads max(0.4, 1) = 1, as long as pad mode is off.
        /// </summary>
        public float GetAnalogueState(InputFunction inputFunction, bool rejectPerpendicularInputs, bool capture)
        {
            // The result is the highest value across all bound inputs. Because every source is
            // non-negative, it is never below zero.
            float highestValue = 0.0f;
            if (InputMappings[(int) inputFunction].PadButtons != null)
            {
                foreach (Buttons button in InputMappings[(int) inputFunction].PadButtons)
                {
                    highestValue = Math.Max(highestValue, GetPadStateAnalogue(button, rejectPerpendicularInputs, capture));
                }
            }
            
            if (_isUsingPad == false)
            {
                if (InputMappings[(int)inputFunction].Key != 0)
                    highestValue = Math.Max(highestValue, GetKeyStateAnalogue(InputMappings[(int)inputFunction].Key, capture));

                if (InputMappings[(int)inputFunction].MouseButton != MouseButtons.None)
                    highestValue = Math.Max(highestValue, GetMouseStateAnalogue(InputMappings[(int)inputFunction].MouseButton, rejectPerpendicularInputs, capture));
            }
            
            return highestValue;
        }

        /// <summary>
        /// Marks every binding of the function with captureType. For pad bindings, None clears all
        /// pad captures, not just these buttons. For the key and the mouse button, None releases
        /// only that one entry.
        /// </summary>
        public void Capture(InputFunction inputFunction, Captured captureType)
        {
            if (InputMappings[(int)inputFunction].PadButtons != null)
            {
                foreach (Buttons button in InputMappings[(int) inputFunction].PadButtons)
                {
                    CapturePadButton(button, captureType);
                }
            }

            // Capture ignores the pad/keyboard mode and marks every bound device.
            if (InputMappings[(int) inputFunction].Key != 0)
                CaptureKey(InputMappings[(int) inputFunction].Key, captureType);

            if (InputMappings[(int) inputFunction].MouseButton != MouseButtons.None)
                CaptureMouseButton(InputMappings[(int) inputFunction].MouseButton, captureType);
        }

        public bool HasMapping(InputFunction inputFunction)
        {
            // The answer depends on the current device. A pad-only binding reports no mapping
            // while the keyboard is active.
            if (IsUsingPad == false)
            {
                if (InputMappings[(int) inputFunction].Key != 0)
                    return true;

                if (InputMappings[(int)inputFunction].MouseButton != MouseButtons.None)
                    return true;

                return false;
            }
            else
            {
                // A non-null list is treated as mapped. ClearInputMappings and SetInputMappingPad
                // only ever leave it null or non-empty.
                return (InputMappings[(int) inputFunction].PadButtons != null);
            }
        }

        /// <summary>
        /// True only for the aggregate Wheel binding. Functions bound to WheelUp or WheelDown, such
        /// as EquipNext, report false.
        /// </summary>
        public bool IsMappedToMouseWheel(InputFunction inputFunction)
        {
            return (IsUsingPad == false && InputMappings[(int)inputFunction].MouseButton == MouseButtons.Wheel);
        }

        /// <summary>
        /// Likewise, only the aggregate Move binding counts, as with RotateCamera by default, and
        /// not RotateCameraLeft.
        /// </summary>
        public bool IsMappedToMouseMovement(InputFunction inputFunction)
        {
            return (IsUsingPad == false && InputMappings[(int)inputFunction].MouseButton == MouseButtons.Move);
        }

        /// <summary>
        /// Read-only view of the mode flag that Update sets.
        /// </summary>
        public bool IsUsingPad { get { return _isUsingPad; } }

        /// <summary>
        /// Translation keys for button names, hashed once at type initialisation from fixed strings
        /// through StringUtil.JenkinsHash. GetInputName passes them to GameImpl.Translate.
        /// </summary>
        public static int BTN_LeftStick = StringUtil.JenkinsHash("BTN_LeftStick");
        public static int BTN_LeftStickUp = StringUtil.JenkinsHash("BTN_LeftStickUp");
        public static int BTN_LeftStickDown = StringUtil.JenkinsHash("BTN_LeftStickDown");
        public static int BTN_LeftStickLeft = StringUtil.JenkinsHash("BTN_LeftStickLeft");
        public static int BTN_LeftStickRight = StringUtil.JenkinsHash("BTN_LeftStickRight");
        public static int BTN_RightStick = StringUtil.JenkinsHash("BTN_RightStick");
        public static int BTN_RightStickUp = StringUtil.JenkinsHash("BTN_RightStickUp");
        public static int BTN_RightStickDown = StringUtil.JenkinsHash("BTN_RightStickDown");
        public static int BTN_RightStickLeft = StringUtil.JenkinsHash("BTN_RightStickLeft");
        public static int BTN_RightStickRight = StringUtil.JenkinsHash("BTN_RightStickRight");
        public static int BTN_LeftTrigger = StringUtil.JenkinsHash("BTN_LeftTrigger");
        public static int BTN_RightTrigger = StringUtil.JenkinsHash("BTN_RightTrigger");
        public static int BTN_DPadLeft = StringUtil.JenkinsHash("BTN_DPadLeft");
        public static int BTN_DPadRight = StringUtil.JenkinsHash("BTN_DPadRight");
        public static int BTN_DPadUp = StringUtil.JenkinsHash("BTN_DPadUp");
        public static int BTN_DPadDown = StringUtil.JenkinsHash("BTN_DPadDown");
        public static int BTN_DPad = StringUtil.JenkinsHash("BTN_DPad");
        public static int BTN_Back = StringUtil.JenkinsHash("BTN_Back");
        public static int BTN_Start = StringUtil.JenkinsHash("BTN_Start");
        public static int BTN_MouseLeft = StringUtil.JenkinsHash("BTN_MouseLeft");
        public static int BTN_MouseMiddle = StringUtil.JenkinsHash("BTN_MouseMiddle");
        public static int BTN_MouseRight = StringUtil.JenkinsHash("BTN_MouseRight");
        public static int BTN_MouseExtra1 = StringUtil.JenkinsHash("BTN_MouseExtra1");
        public static int BTN_MouseExtra2 = StringUtil.JenkinsHash("BTN_MouseExtra2");
        public static int BTN_MouseWheel = StringUtil.JenkinsHash("BTN_MouseWheel");
        public static int BTN_MouseMovement = StringUtil.JenkinsHash("BTN_MouseMovement");
        public static int BTN_MouseMoveLeft = StringUtil.JenkinsHash("BTN_MouseMoveLeft");
        public static int BTN_MouseMoveRight = StringUtil.JenkinsHash("BTN_MouseMoveRight");
        public static int BTN_MouseMoveUp = StringUtil.JenkinsHash("BTN_MouseMoveUp");
        public static int BTN_MouseMoveDown = StringUtil.JenkinsHash("BTN_MouseMoveDown");
        public static int BTN_or = StringUtil.JenkinsHash("BTN_or");
        public static int BTN_and = StringUtil.JenkinsHash("BTN_and");

        /// <summary>
        /// Fixed names for functions with no pad binding, used in the pad branch of GetInputName.
        /// </summary>
        public static int BTN_Community = StringUtil.JenkinsHash("BTN_Community");
        public static int BTN_Quests = StringUtil.JenkinsHash("BTN_Quests");
        public static int BTN_Map = StringUtil.JenkinsHash("BTN_Map");
        
        /// <summary>
        /// neverPad forces the keyboard and mouse branch even while the pad is in use, so a caller
        /// can get the mouse name regardless of the current device.
        /// </summary>
        public string GetInputName(InputFunction inputFunction, bool neverPad)
        {
            if (IsUsingPad == false || neverPad)
            {
                MouseButtons mouseButton = InputMappings[(int)inputFunction].MouseButton;
                Keys key = InputMappings[(int)inputFunction].Key;
                // Only mouse bindings get a name here. A function bound to a key returns null.
                if (mouseButton != MouseButtons.None)
                {
                    switch (mouseButton)
                    {
                        case MouseButtons.Left: return GameImpl.Translate(BTN_MouseLeft);
                        case MouseButtons.Middle: return GameImpl.Translate(BTN_MouseMiddle);
                        case MouseButtons.Right: return GameImpl.Translate(BTN_MouseRight);
                        case MouseButtons.Extra1: return GameImpl.Translate(BTN_MouseExtra1);
                        case MouseButtons.Extra2: return GameImpl.Translate(BTN_MouseExtra2);
                        case MouseButtons.Wheel: return GameImpl.Translate(BTN_MouseWheel);
                        case MouseButtons.Move: return GameImpl.Translate(BTN_MouseMovement);
                        case MouseButtons.MoveUp: return GameImpl.Translate(BTN_MouseMoveUp);
                        case MouseButtons.MoveDown: return GameImpl.Translate(BTN_MouseMoveDown);
                        case MouseButtons.MoveLeft: return GameImpl.Translate(BTN_MouseMoveLeft);
                        case MouseButtons.MoveRight: return GameImpl.Translate(BTN_MouseMoveRight);
                    }
                }
            }
            else
            {
                if (InputMappings[(int)inputFunction].PadButtons != null)
                {
                    // Only the first bound pad button is named. For example, Menu_Increment shows
                    // DPadRight even though LThumbstickRight and RThumbstickRight also trigger it.
                    // Buttons with no case here, such as face buttons and bumpers, fall through
                    // and return null.
                    switch (InputMappings[(int) inputFunction].PadButtons[0])
                    {
                        case Buttons.RightThumbstickDown: return GameImpl.Translate(BTN_RightStickDown);
                        case Buttons.RightThumbstickUp: return GameImpl.Translate(BTN_RightStickUp);
                        case Buttons.RightThumbstickLeft: return GameImpl.Translate(BTN_RightStickLeft);
                        case Buttons.RightThumbstickRight: return GameImpl.Translate(BTN_RightStickRight);
                        case Buttons.LeftThumbstickDown: return GameImpl.Translate(BTN_LeftStickDown);
                        case Buttons.LeftThumbstickUp: return GameImpl.Translate(BTN_LeftStickUp);
                        case Buttons.LeftThumbstickLeft: return GameImpl.Translate(BTN_LeftStickLeft);
                        case Buttons.LeftThumbstickRight: return GameImpl.Translate(BTN_LeftStickRight);
                        case Buttons.LeftTrigger: return GameImpl.Translate(BTN_LeftTrigger);
                        case Buttons.RightTrigger: return GameImpl.Translate(BTN_RightTrigger);
                        case Buttons.DPadRight: return GameImpl.Translate(BTN_DPadRight);
                        case Buttons.DPadLeft: return GameImpl.Translate(BTN_DPadLeft);
                        case Buttons.DPadUp: return GameImpl.Translate(BTN_DPadUp);
                        case Buttons.DPadDown: return GameImpl.Translate(BTN_DPadDown);
                        case Buttons.Back: return GameImpl.Translate(BTN_Back);
                        case Buttons.Start: return GameImpl.Translate(BTN_Start);
                    }
                }
                else
                {
                    // Functions with no pad buttons fall back to these fixed names. Any other
                    // function returns null.
                    switch (inputFunction)
                    {
                        // In pad mode, Move, RotateCamera and Target have no default pad buttons
                        // of their own, only their directional sub-functions do. They reach this
                        // fallback and show the left or right stick.
                        case InputFunction.Move:
                            return GameImpl.Translate(BTN_LeftStick);
                        case InputFunction.RotateCamera:
                            return GameImpl.Translate(BTN_RightStick);
                        case InputFunction.Target:
                            return GameImpl.Translate(BTN_RightStick);
                        // By default, Community, Quests and Map are bound only to F-keys, so the
                        // pad branch falls back to their own names.
                        case InputFunction.Community:
                            return GameImpl.Translate(BTN_Community);
                        case InputFunction.Quests:
                            return GameImpl.Translate(BTN_Quests);
                        case InputFunction.Map:
                            return GameImpl.Translate(BTN_Map);
                    }
                }
            }

            // A null result means no displayable name was found, so callers must handle null.
            return null;
        }

        #endregion
    }
}
