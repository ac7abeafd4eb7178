/*
 * Builds a modal message box centred on screen, with the text above and either OK and Cancel
 * buttons or a single Back button below. The constructor stacks its children top to bottom using a
 * running y-offset, sizes the box from that offset and centres it in the main viewport. OK pops
 * the dialog and then calls OnSelect. Back plays the cancel sound and pops the dialog without
 * calling OnSelect.
 */
using System;
using Microsoft.Xna.Framework;
using CoreLib;

namespace ZombieApocalypse
{
    class MessageBox : WidgetSelectionOwner
    {
        private static int HUD_Back = StringUtil.JenkinsHash("HUD_Back");   
        private static int HUD_OK = StringUtil.JenkinsHash("HUD_OK");
        private static int HUD_Cancel = StringUtil.JenkinsHash("HUD_Cancel");
        /// <summary>
        /// All sizes are in old coordinate units scaled by OldCoordinateConverter.
        /// </summary>
        private static float BorderWidth { get { return 24 * GameImpl.Instance.OldCoordinateConverter; } }
        private static float Width { get { return 800 * GameImpl.Instance.OldCoordinateConverter; } }

        public delegate void SelectFunction ();
        public SelectFunction OnSelect;

        public MessageBox(string msg, SelectFunction onSelect)
        {
            OnSelect = onSelect;
            Style = StyleType.Button;

            // l is the running y-offset: border, 16 of padding, text, 16 more, button row, border.
            // At a converter of 1, with 60-unit text and 40-unit buttons, l goes 40, 100, 116,
            // 156, 180, which gives an 800 by 180 box.
            float l = BorderWidth;
            l += 16 * GameImpl.Instance.OldCoordinateConverter;

            WidgetText t = new WidgetText(msg, StyleType.Default);
            // Text wraps to the inner width, which is 752 at a converter of 1.
            t.MaxWidth = Width - BorderWidth * 2;
            t.LocalOffset = new Vector2(BorderWidth, l);
            AddChild(t);
            l += t.Size.Y;

            l += 16 * GameImpl.Instance.OldCoordinateConverter;

            // With a callback both OK and Cancel are shown. Without one, only Back is shown.
            if (OnSelect != null)
            {
                ButtonWidget ok = new ButtonWidget(GameImpl.Translate(HUD_OK), InputFunction.Menu_MainAction, Click);
                ButtonWidget cancel = new ButtonWidget(GameImpl.Translate(HUD_Cancel), InputFunction.Menu_Back, Back);

                // The row width is both buttons plus a gap of twice DefaultSpacing. The row is
                // centred horizontally, and each button is centred vertically within the taller
                // button's height.
                float w = ok.Size.X + DefaultSpacing * 2.0f + cancel.Size.X;
                float h = Math.Max(ok.Size.Y, cancel.Size.Y);

                float x = Width * 0.5f - w * 0.5f;
                ok.LocalOffset = new Vector2(x, l + h * 0.5f - ok.Size.Y * 0.5f);
                x += ok.Size.X + DefaultSpacing * 2.0f;
                cancel.LocalOffset = new Vector2(x, l + h * 0.5f - cancel.Size.Y * 0.5f);
                x += cancel.Size.X;

                AddChild(ok);
                AddChild(cancel);

                l += h;
            }
            else
            {
                ButtonWidget back = new ButtonWidget(GameImpl.Translate(HUD_Back), InputFunction.Menu_Back, Back);

                float w = back.Size.X;
                float h = back.Size.Y;

                float x = Width * 0.5f - w * 0.5f;
                back.LocalOffset = new Vector2(x, l + h * 0.5f - back.Size.Y * 0.5f);
                x += back.Size.X;

                AddChild(back);

                l += h;
            }

            l += BorderWidth;

            Size = new Vector2(Width, l);
            // Centres the finished box in the main viewport using the size just computed.
            LocalOffset = new Vector2(Session.MainViewport.Width * 0.5f - Size.X * 0.5f, Session.MainViewport.Height * 0.5f - Size.Y * 0.5f);
        }

        public override void Click()
        {
            // The dialog is popped before the callback runs. With no callback, OK only closes the
            // box.
            Hud.Instance.InfoScreen.PopDialog();
            if (OnSelect != null)
            {
                OnSelect();
            }
        }

        public override void Back()
        {
            SoundManager.PlayMenuSound(SoundManager.CancelSound);
            Hud.Instance.InfoScreen.PopDialog();
        }
    }
}
