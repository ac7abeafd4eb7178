/*
 * Shared base for notepad items: light, with a price of 0, indestructible, and usable from the
 * info screen for any character. Using it looks up the subclass's speech hash and queues that
 * speech on a living, non-zombie character, then asks the info screen to close.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public abstract class Notepad : Equipment
    {
        public abstract int GetSpeechHash();

        public override Texture2D Icon
        {
            get { return NotepadIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        public override float GetPrice()
        {
            return 0f;
        }

        public override bool CanBeDestroyed()
        {
            return false;
        }

        public override bool CanBeUsedFromInfoScreen( Character character )
        {
            return true;
        }

        public override ButtonPromptWidget GetInfoScreenButtonPrompt( Character character )
        {
            return Hud.Instance.ButtonPromptBar.BtnPromptUse;
        }

        public override bool OnUsedFromInfoScreen( Character character, EquipmentWidget widget )
        {
            var speech = StoryManager.Instance.GetSpeechByHash( GetSpeechHash() );
            // If the character is null, dead or a zombie, or no speech exists for the hash,
            // nothing is queued, but the screen still closes.
            if ( character != null && speech != null && character.AliveAndNotZombie )
            {
                character.PushQueuedSpeech( speech, null );
            }
            // Unlike the syringes, this path makes no depletion call on the widget.
            Hud.Instance.InfoScreen.WantClose = true;
            return true;
        }
    }
}
