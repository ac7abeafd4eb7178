/*
 * Owns the ragdolls created for characters, steps each one on Update, and draws them only when the
 * static debug-draw flag is on. Callers create a ragdoll through CreateRagdoll and later remove it
 * with DeleteRagdoll; only ragdolls in the list are updated and drawn. Four public static flags
 * hold global ragdoll and debug settings. They are shared by every instance and exposed both
 * directly and through matching Get and Set methods.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace ZombieApocalypse
{
    public class ParticlePhysicsManager
    {
        #region Fields (1)

        /// <summary>
        /// Holds every ragdoll created here and not yet deleted. Update and Draw work from this
        /// list.
        /// </summary>
        private List<ParticleRagdoll> _ragdolls = new List<ParticleRagdoll>();

        #endregion Fields

        #region Constructors (1)

        public ParticlePhysicsManager()
        {
        }

        #endregion Constructors

        #region Methods (12)

        // Public Methods (12) 

        public ParticleRagdoll CreateRagdoll(Character owner)
        {
            // The new ragdoll is added to the list before it is returned, so it takes part in the
            // next Update.
            var ragdoll = new ParticleRagdoll(owner);
            this._ragdolls.Add(ragdoll);
            return ragdoll;
        }

        public void DeleteRagdoll(ParticleRagdoll ragdoll)
        {
            // List.Remove does nothing and returns false when the ragdoll is not in the list, so
            // deleting twice or deleting an unknown ragdoll has no effect.
            this._ragdolls.Remove(ragdoll);
        }

        public void Update()
        {
            // The backward index means that if a ragdoll's Update removes that ragdoll through
            // DeleteRagdoll, every earlier entry is still visited.
            for (int i = this._ragdolls.Count - 1; i >= 0; --i)
            {
                this._ragdolls[i].Update();
            }
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
            if (DrawPhysicsObjects)
            {
                // foreach throws if the list changes while it runs, so ragdolls must not be
                // created or deleted from inside Draw.
                foreach (var ptr in this._ragdolls)
                {
                    ptr.Draw(graphicsDevice);
                }
            }
        }

        public static void SetDebugDrawPhysicsObjects(bool on)
        {
            DrawPhysicsObjects = on;
        }

        public static void SetRagdollBindPose(bool on)
        {
            RagdollBindPose = on;
        }

        public static void SetRagdollImpactForce(bool on)
        {
            RagdollImpactForce = on;
        }

        public static void SetRagdollSleep(bool on)
        {
            RagdollSleep = on;
        }

        public static bool GetDebugDrawPhysicsObjects()
        {
            return DrawPhysicsObjects;
        }

        public static bool GetRagdollBindPose()
        {
            return RagdollBindPose;
        }

        public static bool GetRagdollImpactForce()
        {
            return RagdollImpactForce;
        }

        public static bool GetRagdollSleep()
        {
            return RagdollSleep;
        }

        #endregion Methods

        #region Static Fields (4)

        /// <summary>
        /// Defaults: debug drawing off, bind pose off, impact force on, sleep on.
        /// </summary>
        public static bool DrawPhysicsObjects = false;

        public static bool RagdollBindPose = false;

        public static bool RagdollImpactForce = true;

        public static bool RagdollSleep = true;

        #endregion Static Fields
    }
}
