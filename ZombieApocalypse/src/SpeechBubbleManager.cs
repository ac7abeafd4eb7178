/*
 * Keeps one speech bubble for each speaking visible character in the world, plus a single bubble
 * for the character focused in the HUD's Pip view. Update takes the visible characters, creates or
 * refreshes bubbles from their speech state, moves them above their speakers and removes those
 * that report finished. The Draw methods then render world bubbles with the camera and the Pip
 * bubble without one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SpeechBubbleManager
    {
        public List<SpeechBubble> WorldSpeechBubbles = new List<SpeechBubble>();
        public SpeechBubble PipSpeechBubble = null;

        public SpeechBubble FindSpeechBubble(Character speaker)
        {
            // The Pip bubble is checked first, so it wins over a world bubble for the same
            // speaker.
            if (PipSpeechBubble != null && PipSpeechBubble.Speaker == speaker)
                return PipSpeechBubble;
            return FindWorldSpeechBubble(speaker);
        }

        public SpeechBubble FindWorldSpeechBubble(TileObject speaker)
        {
            foreach (var sb in WorldSpeechBubbles)
            {
                if (sb.Speaker == speaker)
                    return sb;
            }
            return null;
        }

        public void OnFontModeChanged()
        {
            foreach (var sb in WorldSpeechBubbles)
                sb.SetSpeaking(sb.Speaking, sb.SpeechStartTime, sb.Text, true);

            if (PipSpeechBubble != null)
                PipSpeechBubble.SetSpeaking(PipSpeechBubble.Speaking, PipSpeechBubble.SpeechStartTime, PipSpeechBubble.Text, true);
        }

        public void Update(List<Character> visibleCharacters)
        {
            int currentFrame = Session.Instance.Frame;
            Character controlledCharacter = Session.Instance.ControlledCharacter;
            Character pipCharacter = Hud.Instance.Pip.FocusObject as Character;

            foreach (var c in visibleCharacters)
            {
                var sb = FindWorldSpeechBubble(c);
                // The focused Pip character gets no new world bubble; its speech is handled by
                // PipSpeechBubble below.
                if (c.Speaking != null && c != pipCharacter)
                {
                    if (sb == null)
                    {
                        sb = new SpeechBubble(c, false);
                        WorldSpeechBubbles.Add(sb);
                    }
                    sb.LastFrame = currentFrame;
                    sb.SetSpeaking(c.Speaking, c.SpeechStartTime, c.SpeakingText, false);
                }

                // Position is refreshed even after speech stops, so a lingering bubble follows its
                // speaker; at scale 1 it sits 1.8 × 1.1 = 1.98 units above.
                if (sb != null)
                    sb.WorldPos = c.Position + new Vector3(0.0f, c.GetScale() * 1.8f * 1.1f, 0.0f);
            }

            // Iterating backwards lets RemoveAt run without skipping the next bubble.
            for (var i = WorldSpeechBubbles.Count - 1; i >= 0; i--)
            {
                WorldSpeechBubbles[i].Update(currentFrame);
                if (WorldSpeechBubbles[i].IsFinished())
                    WorldSpeechBubbles.RemoveAt(i);
            }

            if (pipCharacter != null && pipCharacter.Speaking != null)
            {
                if (PipSpeechBubble == null)
                    PipSpeechBubble = new SpeechBubble(pipCharacter, true);
                // After a focus change the old bubble keeps its old speaker and is not refreshed;
                // a bubble for the new focus is created only once the old one finishes and is
                // cleared.
                if (PipSpeechBubble.Speaker == pipCharacter)
                {
                    PipSpeechBubble.LastFrame = currentFrame;
                    PipSpeechBubble.SetSpeaking(pipCharacter.Speaking, pipCharacter.SpeechStartTime, pipCharacter.SpeakingText, false);
                }
            }

            if (PipSpeechBubble != null)
            {
                // A bubble whose speaker is no longer the Pip focus is updated with -10000 in
                // place of the current frame.
                PipSpeechBubble.Update(pipCharacter == PipSpeechBubble.Speaker ? currentFrame : -10000);
                if (PipSpeechBubble.IsFinished())
                    PipSpeechBubble = null;
            }
        }

        public void DrawWorldSpeechBubbles(GraphicsDevice graphicsDevice, Camera camera)
        {
            foreach (var sb in WorldSpeechBubbles)
                sb.Draw(graphicsDevice, camera);
        }

        public void DrawPipSpeechBubble(GraphicsDevice graphicsDevice)
        {
            if (PipSpeechBubble != null)
                PipSpeechBubble.Draw(graphicsDevice, null);
        }
    }
}
