/*
 * Owns the list of live special effects, advances each one per frame and deletes those that report
 * they are finished. Dispose only stops their sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SpecialEffectManager
    {
        #region Instance Data
        public List<SpecialEffect> SpecialEffects = new List<SpecialEffect>();
        #endregion

        #region Constructor
        public SpecialEffectManager()
        {
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Stops each effect's sound but leaves the list itself as it is.
        /// </summary>
        public void Dispose()
        {
            foreach (SpecialEffect se in this.SpecialEffects)
            {
                se.StopSound();
            }
        }
        #endregion

        #region Update
        public void Update(TimeSpan dt)
        {
            // i is not advanced after Delete, so when the deleted effect leaves the list, the
            // effect that shifts into slot i is processed next instead of being skipped.
            int i = 0;
            while (i < this.SpecialEffects.Count)
            {
                SpecialEffect se = this.SpecialEffects[i];
                se.Update(dt);
                if (se.IsFinished())
                {
                    se.Delete();
                }
                else
                {
                    ++i;
                }
            }
        }
        #endregion
    }
}
