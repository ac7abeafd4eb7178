/*
 * Draws a tracer streak that travels from a start point to an end point at a fixed speed, then
 * triggers an impact effect at the end. Spawn sets the endpoints, the segment length and a
 * bounding box around both points, then calls Init. Update advances the travelled distance each
 * tick. Once the tail has passed the end, it plays a sound and spawns blood, smoke or a short
 * reflected tracer, depending on the hit kind. Gather turns the travelled distance into a visible
 * segment with faded ends.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public class BulletEffect : SpriteEffect
    {
        /// <summary>
        /// Length in world units of the visible streak behind the head. It is also the extra
        /// distance the head travels past End before the effect counts as finished.
        /// </summary>
        private const float Tail = 2;
        private const float Speed = 100;

        private Vector3 Start;
        private Vector3 End;

        private float Length;

        /// <summary>
        /// Distance the head has travelled from Start. It keeps growing past Length by up to Tail.
        /// </summary>
        private float Dist;

        private Vector3 HitNormal;
        private BulletHitEffect HitEffect;

        public BulletEffect() { }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.BulletEffect;
        }

        public static BulletEffect Spawn(Vector3 start, Vector3 end, Vector3 hitNormal, BulletHitEffect hitEffect)
        {
            BulletEffect bullet = new BulletEffect();
            bullet.Start = start;
            bullet.End = end;
            bullet.Length = (end - start).Length();
            bullet.SetBoundingBox(new BoundingBox(Vector3.Min(start, end), Vector3.Max(start, end)));
            bullet.HitNormal = hitNormal;
            bullet.HitEffect = hitEffect;
            bullet.Init();

            return bullet;
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            reflector.Add(ref Start);
            reflector.Add(ref End);
            reflector.Add(ref Length);
            reflector.Add(ref Dist);
            reflector.Add(ref HitNormal);
            reflector.Add(ref HitEffect);
        }

        public override SFXTex Tex()
        {
            return SFXTex.Bullet;
        }

        public override bool IsFinished()
        {
            // With Length 10 the effect ends once Dist reaches 12, when the tail has reached End.
            return Dist - Tail >= Length;
        }

        public override void Update(TimeSpan dt)
        {
            Dist += Speed * (float)dt.TotalSeconds;

            if (IsFinished())
            {
                switch (HitEffect)
                {
                    case BulletHitEffect.Blood:
                        Session.Instance.SoundManager.PlaySound3DFromList (SoundManager.BulletHitSounds, End);

                        BloodEffect.Spawn(End, HitNormal);
                        break;

                    case BulletHitEffect.Smoke:
                        SmokeEffect.Spawn(End, HitNormal);
                        break;

                    case BulletHitEffect.Ricochet:
                        Session.Instance.SoundManager.PlaySound3DFromList (SoundManager.RicochetSounds, End);
                        
                        // The reflected tracer runs 4 units along the hit normal. It uses None, so
                        // it triggers no further effect when it finishes.
                        Spawn(End, End + HitNormal * 4, -HitNormal, BulletHitEffect.None);
                        break;

                    default:
                        break;
                }
            }
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            Vector3 dir = (End - Start) / Length;

            // The segment is clamped to the range 0 to Length. alpha1 is the opacity at the tail:
            // while Dist < Tail the tail sits at Start and is partly opaque (Dist 1 gives 0.5),
            // and from Dist 2 it is 0. alpha2 at the head stays 1 until Dist passes Length, then
            // falls (Dist = Length + 1 gives 0.5).
            float renderStart = Math.Max(Dist - Tail, 0);
            float renderEnd = Math.Min(Dist, Length);
            float alpha1 = Math.Max(0, (Tail - Dist) / Tail);
            float alpha2 = Math.Min(1, 1 - (Dist - Length) / Tail);

            int renderEffect = renderer.BeginEffect(Id);
            renderer.AddLine(renderEffect, Start + dir * renderStart, Start + dir * renderEnd,
                             alpha1, alpha2, 0.05f, 1, camera);
        }
    }
}
