/*
 * Stores one particle's spawn time, position, velocity, rotation and spin as a value type, and
 * advances it with a simple per-step integration. Update and its 2x and 4x variants return a new
 * Particle instead of changing this one, so callers must store the result. Reflect hands each
 * field by reference to a Reflector.
 */
using Microsoft.Xna.Framework;
using System;

namespace ZombieApocalypse
{
    public struct Particle : IReflectable
    {
        public TimeSpan CreationTime;
        public Vector3 Pos;
        public Vector3 Vel;
        public float Rot;
        public float RotVel;

        /// <summary>
        /// A struct factory that sets all five fields in one call.
        /// </summary>
        public static Particle Create(TimeSpan creationTime, Vector3 pos, Vector3 vel, float rot, float rotVel)
        {
            Particle p = new Particle();
            p.CreationTime = creationTime;
            p.Pos = pos;
            p.Vel = vel;
            p.Rot = rot;
            p.RotVel = rotVel;
            return p;
        }

        /// <summary>
        /// Gravity is added to the vertical velocity as a per-step amount that is not scaled by
        /// dts. Damping then scales the whole velocity, including that gravity, and position moves
        /// with the new velocity. Example: Vel.Y 0, gravity -1, damping 0.5 and dts 0.1 give vel.Y
        /// -0.5 and a position change of -0.05.
        /// </summary>
        public Particle Update(float dts, float gravity, float damping, float rotDamping)
        {
            Vector3 pos = Pos;
            Vector3 vel = Vel;
            float rot = Rot;
            float rotVel = RotVel;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            // CreationTime is carried over unchanged, so age is still measured from spawn.
            return Particle.Create(CreationTime, pos, vel, rot, rotVel);
        }

        /// <summary>
        /// Runs exactly the same operations as two Update calls with the same arguments, covering 2
        /// × dts in one call.
        /// </summary>
        public Particle Update2x(float dts, float gravity, float damping, float rotDamping)
        {
            Vector3 pos = Pos;
            Vector3 vel = Vel;
            float rot = Rot;
            float rotVel = RotVel;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            return Particle.Create(CreationTime, pos, vel, rot, rotVel);
        }

        /// <summary>
        /// Runs four Update steps in sequence, covering 4 × dts with the same gravity and damping
        /// applied at each step.
        /// </summary>
        public Particle Update4x(float dts, float gravity, float damping, float rotDamping)
        {
            Vector3 pos = Pos;
            Vector3 vel = Vel;
            float rot = Rot;
            float rotVel = RotVel;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            vel.Y += gravity;
            vel *= damping;
            rotVel *= rotDamping;

            pos += vel * dts;
            rot += rotVel * dts;

            return Particle.Create(CreationTime, pos, vel, rot, rotVel);
        }

        /// <summary>
        /// Each field is passed by ref so the reflector can read or write it in place, in this
        /// fixed order.
        /// </summary>
        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref CreationTime);
            reflector.Add(ref Pos);
            reflector.Add(ref Vel);
            reflector.Add(ref Rot);
            reflector.Add(ref RotVel);
        }
    }
}
