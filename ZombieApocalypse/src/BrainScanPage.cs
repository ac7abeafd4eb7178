/*
 * Shows a scrollable info page for one character: its personality traits, its opinion of each
 * other character found in its memories, and every memory. Activate builds the outlined scrolling
 * frame once and then calls Populate. Populate re-measures the frame, clears it and lays the
 * widgets out from top to bottom, handing the previous children to the opinion and memory widget
 * factories. Four characters, picked by unique ID, show only a centred error label unless the page
 * was built in debug mode.
 */
namespace ZombieApocalypse
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class BrainScanPage : InfoPage
    {
        private bool Debug;
        private Character CurrentCharacter;
        private WidgetContainer _frame;
        /// <summary>
        /// Translation keys are hashed once when the type loads, so each Translate call takes an
        /// int instead of hashing the string again.
        /// </summary>
        private static int INFOPAGE_BrainScan = CoreLib.StringUtil.JenkinsHash("INFOPAGE_BrainScan");
        private static int HUD_Personality = CoreLib.StringUtil.JenkinsHash("HUD_Personality");
        private static int HUD_Opinions = CoreLib.StringUtil.JenkinsHash("HUD_Opinions");
        private static int HUD_Memories = CoreLib.StringUtil.JenkinsHash("HUD_Memories");
        private static int HUD_SystemError = CoreLib.StringUtil.JenkinsHash("HUD_SystemError");

        public override void BuildDisplayName(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(INFOPAGE_BrainScan));
        }

        public BrainScanPage(Character character, bool debug)
        {
            this.CurrentCharacter = character;
            this.Debug = debug;
        }

        /// <summary>
        /// Insets the frame by twice the border width on the left, right, top and bottom. For
        /// example, a 400x300 page with a border of 4 gives a 384x284 frame at offset (8, 8).
        /// </summary>
        private void CalcFrameSizeAndOffset(out Vector2 size, out Vector2 offset)
        {
            float topPadding = DefaultBorderWidth * 2f;
            float sidePadding = DefaultBorderWidth * 2f;
            size = new Vector2(base.Size.X - (sidePadding * 2f), (base.Size.Y - topPadding) - (DefaultBorderWidth * 2f));
            offset = new Vector2(sidePadding, topPadding);
        }

        /// <summary>
        /// The frame is created only on the first activation. Later activations reuse it and just
        /// repopulate, so Populate always finds _frame set when reached through here.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            if (this._frame == null)
            {
                Vector2 frameSize;
                Vector2 frameOffset;
                this.CalcFrameSizeAndOffset(out frameSize, out frameOffset);
                this._frame = new WidgetContainer(frameSize);
                this._frame.Style = Widget.StyleType.Outline;
                this._frame.Scrollable = true;
                this._frame.LocalOffset = frameOffset;
                base.AddChild(this._frame);
            }
            this.Populate();
        }

        /// <summary>
        /// Walks every personality index in order and appends the translated PERSONALITY_ name for
        /// each one the character has, separated by a comma and a space. With traits at indices 0
        /// and 2, the result is those two translations joined by ", "; with none, it is empty.
        /// </summary>
        public static StringBuilder BuildPersonalityString(Character character)
        {
            StringBuilder sb = new StringBuilder(50);
            for (int i = 0; i < CoreLib.Story.PersonalityTypeNames.Length; i++)
            {
                if (character.HasPersonality((CoreLib.PersonalityType)i))
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(',');
                        sb.Append(' ');
                    }
                    sb.Append(GameImpl.Translate("PERSONALITY_" + CoreLib.Story.PersonalityTypeNames[i]));
                }
            }
            return sb;
        }

        /// <summary>
        /// Needs _frame to exist, so it must run after Activate has created it. CalcSize runs first
        /// so the frame is sized from the page's current size.
        /// </summary>
        public override void Populate()
        {
            this.CalcSize();
            this.CalcFrameSizeAndOffset(out this._frame.Size, out this._frame.LocalOffset);
            // The old children are copied out before they are deleted, so the opinion and memory
            // factories below can be handed the previous widgets.
            Widget[] oldChildren = new Widget[this._frame.Children.Count];
            this._frame.Children.CopyTo(oldChildren);
            this._frame.DeleteAllChildren();
            // For these four IDs, a non-debug page shows only the error label, centred in the
            // frame, and returns before any other section is built.
            if (((this.CurrentCharacter.GetUniqueID() == Character.UNIQUEID_AliceIvers) || (this.CurrentCharacter.GetUniqueID() == Character.UNIQUEID_CharlieCashman)) || ((this.CurrentCharacter.GetUniqueID() == Character.UNIQUEID_LouMarchbanks) || (this.CurrentCharacter.GetUniqueID() == Character.UNIQUEID_CharleyParkhurst)))
            {
                if (!this.Debug)
                {
                    WidgetText labelError = new WidgetText(GameImpl.Translate(HUD_SystemError), Widget.StyleType.Default);
                    labelError.LocalOffset = new Vector2((this._frame.Size.X * 0.5f) - (labelError.Size.X * 0.5f), (this._frame.Size.Y * 0.5f) - (labelError.Size.Y * 0.5f));
                    this._frame.AddChild(labelError);
                    return;
                }
            }
            // offsetY is a running cursor: each widget is placed at it, and then it moves down by
            // that widget's height plus DefaultSpacing.
            float offsetY = DefaultSpacing;
            float offsetX = DefaultSpacing;
            WidgetText labelPersonality = new WidgetText(GameImpl.Translate(HUD_Personality), Widget.StyleType.Default);
            labelPersonality.LocalOffset = new Vector2(offsetX, offsetY);
            this._frame.AddChild(labelPersonality);
            offsetY += labelPersonality.Size.Y + DefaultSpacing;
            StringBuilder sbPersonality = BuildPersonalityString(this.CurrentCharacter);
            WidgetText labelPersonalityString = new WidgetText(sbPersonality, Widget.StyleType.Default);
            labelPersonalityString.LocalOffset = new Vector2(offsetX, offsetY);
            // Wraps the trait list so it stays inside the frame with DefaultSpacing on both sides.
            labelPersonalityString.MaxWidth = this._frame.Size.X - (DefaultSpacing * 2f);
            this._frame.AddChild(labelPersonalityString);
            offsetY += labelPersonalityString.Size.Y + DefaultSpacing;
            WidgetText labelOpinions = new WidgetText(GameImpl.Translate(HUD_Opinions), Widget.StyleType.Default);
            labelOpinions.LocalOffset = new Vector2(offsetX, offsetY);
            this._frame.AddChild(labelOpinions);
            offsetY += labelOpinions.Size.Y + DefaultSpacing;
            // Collects each distinct actor across all memories, in order of first appearance,
            // skipping the character itself and memories with no actor. Each other character
            // therefore gets one opinion graph however many memories mention them.
            System.Collections.Generic.List<Character> chars = new System.Collections.Generic.List<Character>();
            for (int i = 0; i < this.CurrentCharacter.Memories.Count; i++)
            {
                Character other = this.CurrentCharacter.Memories[i].Actor;
                if ((other != this.CurrentCharacter) && !chars.Contains(other) && (other != null))
                {
                    chars.Add(other);
                }
            }
            foreach (Character other in chars)
            {
                float approval;
                float trust;
                this.CurrentCharacter.CalcApprovalRating(other, out approval, out trust);
                OpinionGraphWidget opinionWidget = OpinionGraphWidget.CreateOrRefresh(oldChildren, this.CurrentCharacter, other, approval, trust);
                opinionWidget.LocalOffset = new Vector2(offsetX, offsetY);
                this._frame.AddChild(opinionWidget);
                offsetY += opinionWidget.Size.Y + DefaultSpacing;
            }
            WidgetText labelMemories = new WidgetText(GameImpl.Translate(HUD_Memories), Widget.StyleType.Default);
            labelMemories.LocalOffset = new Vector2(offsetX, offsetY);
            this._frame.AddChild(labelMemories);
            offsetY += labelMemories.Size.Y + DefaultSpacing;
            // Unlike the opinions list, every memory gets a widget, including those with no actor
            // or with the character as actor.
            for (int i = 0; i < this.CurrentCharacter.Memories.Count; i++)
            {
                MemoryWidget memory = MemoryWidget.CreateOrRefresh(oldChildren, this.CurrentCharacter, this.CurrentCharacter.Memories[i]);
                memory.LocalOffset = new Vector2(offsetX, offsetY);
                this._frame.AddChild(memory);
                offsetY += memory.Size.Y + DefaultSpacing;
            }
            // The cursor's final value becomes the scrollable content height.
            this._frame.ContentsSize = new Vector2(this._frame.Size.X, offsetY);
        }
    }
}
