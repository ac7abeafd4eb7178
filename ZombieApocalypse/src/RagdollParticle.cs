/*
 * One point mass of a ragdoll, stepped by position Verlet, in which the velocity is implied by Pos
 * − OldPos, and carrying per-step force and ground-contact state.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using CoreLib;

namespace ZombieApocalypse
{
    public struct RagdollParticle
    {
        static float OnGroundDrag = 0.25f;

        public Vector3 Pos;
        public Vector3 OldPos;
        public Vector3 VerletPos;
        public Vector3 ForceAccumulator;

        public Vector3 HitForce;
        public int HitForceFramesLeft;
        public bool OnGround;

        /// <summary>
        /// Setting all three positions equal gives the particle zero initial velocity.
        /// </summary>
        public RagdollParticle(Vector3 pos) { Pos = VerletPos = OldPos = pos; ForceAccumulator = Vector3.Zero; HitForce = Vector3.Zero; HitForceFramesLeft = 0; OnGround = false; }

        public void Verlet(float dts)
        {
            // Ground contact scales the implied velocity by 0.75, so Pos 1, OldPos 0 with no force
            // gives 1.75; ForceAccumulator is used directly as an acceleration times dts².
            var a = Pos + (1 - (OnGround ? OnGroundDrag : 0)) * (Pos - OldPos) + ForceAccumulator * dts * dts;
            OldPos = Pos;
            VerletPos = Pos = a;
            // Contact and force both reset after each step, so they must be set again before the
            // next Verlet call.
            OnGround = false;
            ForceAccumulator = Vector3.Zero;
        }
    }
}
