/*
 * Rocket that flies in a straight line at a fixed speed, leaves a smoke trail, and explodes on
 * impact or at its maximum range. Spawn sets the start time, position and a world matrix facing
 * the given direction, then Init starts a looping 3D rocket sound. Each Update raycasts the step
 * ahead, moves to the hit point, and drops trail puffs at even spacing along the path. On a hit or
 * at range, it spawns a Splosion and stops the sound. The trail keeps updating after the
 * explosion, and the effect finishes only once every puff has aged out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class RPGProjectile : ParticleEffect
    {
        private static float Speed = 32;

        /// <summary>
        /// Spacing along the flight path between trail puffs, and the random jitter added to each
        /// puff's position.
        /// </summary>
        private static float DistBetweenParticles = 0.125f;
        private static float ParticleRandomOffset = 0.125f;
        /// <summary>
        /// Puffs reach full radius after ParticleExpandTime seconds and fade to zero alpha at
        /// ParticleLifetime.
        /// </summary>
        private static float ParticleExpandTime = 0.25f;
        private static float ParticleLifetime = 2;
        private static float ParticleRadius = 0.5f;
        private static float ParticleAlpha = 0.5f;

        private static Profiler _rayCastTimer = new Profiler("Update.SpecialEffectManager.Raycast");
        private static Profiler _addParticlesTimer = new Profiler("Update.SpecialEffectManager.AddParticles");
        private static Profiler _spawnSplosionTimer = new Profiler("Update.SpecialEffectManager.SpawnSplosion");

        private Character _source;
        private TileObject _target;
        private TimeSpan _startTime;
        private Vector3 _startPos;
        private Matrix _world;
        private float _maxRange;
        private float _damage;
        /// <summary>
        /// _lastParticleDist is the path distance of the latest puff. Update emits puffs until it
        /// passes _distTravelled.
        /// </summary>
        private float _distTravelled;
        private float _lastParticleDist;
        private bool _exploded;

        private SoundEffectInstance _soundInstance;
        private AudioEmitter _audioEmitter;

        public RPGProjectile() { }

        public static RPGProjectile Spawn(Character source, TileObject target, Vector3 pos, Vector3 dir, float maxRange, float damage)
        {
            RPGProjectile p = new RPGProjectile();
            p._startTime = Session.Instance.Time;
            p._startPos = pos;
            p._world = Matrix.CreateWorld(pos, dir, Vector3.Up);
            p._source = source;
            p._target = target;
            p._maxRange = maxRange;
            p._damage = damage;

            p.Init();

            return p;
        }

        public override void Init()
        {
            base.Init();

            _audioEmitter = new AudioEmitter();
            _audioEmitter.Position = _world.Translation;
            _audioEmitter.Velocity = Speed * _world.Forward;

            if (SoundManager.RPGRocketSound != null)
            {
                // If the play limit is hit, the exception is swallowed and the rocket continues
                // without sound.
                try
                {
                    _soundInstance = SoundManager.RPGRocketSound.CreateInstance();
                    _soundInstance.IsLooped = true;
                    _soundInstance.Apply3D(Session.Instance.SoundManager.Listeners, _audioEmitter);
                    _soundInstance.Play();
                }
                catch (InstancePlayLimitException)
                {

                }
            }
        }

        public override void Delete()
        {
            // The looping sound is stopped and disposed before the base deletion.
            StopSound();
            base.Delete();
        }

        public override void StopSound()
        {
            if (_soundInstance != null)
            {
                _soundInstance.Stop();
                _soundInstance.Dispose();
                _soundInstance = null;
            }
            _audioEmitter = null;
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.RPGProjectile;
        }

        public override bool IsFinished()
        {
            return _exploded && Particles.Count == 0;
        }

        public override void Update(TimeSpan dt)
        {
            if (!_exploded)
            {
                RaycastResult ray;
                using (ProfileMarker pm = new ProfileMarker(_rayCastTimer))
                {
                    // The step is speed times frame time, but never beyond the remaining range.
                    // For example, speed 32 at 0.05 s gives 1.6 units, cut to 0.5 if only 0.5 of
                    // the range is left.
                    float dist = Math.Min(Speed * (float)dt.TotalSeconds, _maxRange - _distTravelled);
                    Ray r = new Ray(_world.Translation, _world.Forward * dist);
                    int filterFlags = 7722;
                    ray = Terrain.Instance.RayCast(r, dist, filterFlags, _source.InsideBuilding, _source, _target);
                    // Both the new position and the distance added come from the raycast result,
                    // not from dist.
                    _world.Translation = ray.GetHitPosition();
                    _distTravelled += ray.HitDist;

                    _audioEmitter.Position = _world.Translation;
                    _audioEmitter.Velocity = Speed * _world.Forward;
                }

                using (ProfileMarker pm = new ProfileMarker(_addParticlesTimer))
                {
                    // Add particles
                    while (_lastParticleDist <= _distTravelled)
                    {
                        _lastParticleDist += DistBetweenParticles;
                        // Each puff is back-dated to when the rocket passed that point (start time
                        // plus distance over speed), minus one frame. At 1 unit along, that is
                        // start + 1/32 s - dt, so puffs within one long step get different ages.
                        TimeSpan t = _startTime + TimeSpan.FromSeconds(_lastParticleDist / Speed) - dt;

                        // Measured from _startPos along the forward direction, which never changes
                        // after Spawn.
                        Vector3 pos = _startPos + _lastParticleDist * _world.Forward + MathUtil.RandomVec3() * ParticleRandomOffset;

                        float rot = MathUtil.RandomFloat() * (float)Math.PI * 2;
                        Particles.Add(Particle.Create(t, pos, Vector3.Zero, rot, 0));
                    }
                }

                // Explodes when the ray hit an object, or when the travelled distance is within
                // 0.1 of the maximum range.
                if (ray.HitObject != null || _distTravelled >= _maxRange - 0.1f)
                {
                    // Hit something - splode
                    using (ProfileMarker pm = new ProfileMarker(_spawnSplosionTimer))
                    {
                        Splosion.Spawn(_source, _target, _world.Translation, _damage, false);
                        _exploded = true;

                        // The sound is only stopped here. Disposal happens in StopSound.
                        if (_soundInstance != null)
                            _soundInstance.Stop();
                    }
                }
            }

            using (ProfileMarker pm = new ProfileMarker(ParticleEffect._updateParticlesTimer))
            {
                // Remove old particles
                TimeSpan time = Session.Instance.Time;
                TimeSpan particleLifeTime = TimeSpan.FromSeconds(ParticleLifetime);
                // Puffs are appended in increasing creation time, so removing from the front until
                // one is young enough clears every expired puff.
                while (Particles.Count > 0 && time - Particles[0].CreationTime >= particleLifeTime)
                {
                    Particles.RemoveAt(0);
                }
            }

            // Passes zero gravity and damping factors of 1. The puffs were created with zero
            // velocity.
            UpdateParticles(dt, 0, 1, 1, ParticleRadius);

            using (ProfileMarker pm = new ProfileMarker(ParticleEffect._updateBoundingBoxTimer))
            {
                // Update bounding box
                float radius = 0.4f;
                BoundingBox bounds = new BoundingBox(_world.Translation - new Vector3(radius, radius, radius),
                                                 _world.Translation + new Vector3(radius, radius, radius));
                // The bounding box only grows: each step merges it with a 0.4 box around the
                // current position, so it spans the whole path flown so far.
                SetBoundingBox(new BoundingBox(Vector3.Min(_boundingBox.Min, bounds.Min), Vector3.Max(_boundingBox.Max, bounds.Max)));
            }
        }

        public override void Gather(SpecialEffectRenderer renderer, Camera camera)
        {
            TimeSpan time = Session.Instance.Time;

            int renderEffect = renderer.BeginEffect(Id);
            for (int i = 0; i < Particles.Count; i++)
            {
                float age = (float)(time - Particles[i].CreationTime).TotalSeconds;

                // Radius grows with the square root of age until ParticleExpandTime, then stays at
                // ParticleRadius. For example, age 0.0625 s gives sqrt(0.25) * 0.5 = 0.25.
                float radius = (float)Math.Sqrt(Math.Min(age / ParticleExpandTime, 1)) * ParticleRadius;
                float alpha = (1 - age / ParticleLifetime) * ParticleAlpha;
                renderer.AddParticle(renderEffect, Particles[i].Pos, radius, alpha, Particles[i].Rot, camera);
            }
        }

        public override void Draw(ref DrawParams drawParams)
        {
            // The warhead model is drawn only before the explosion, while the trail remains
            // visible through Gather.
            if (!_exploded)
            {
                Matrix world = BasicModelObject.FBXToModelSpaceTransform * _world;

                Equipment.RPGWarheadModel.Draw(ref drawParams, ref world, null);
            }
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            // The sound instance and emitter are not part of the reflected state.
            reflector.Add<Character>(ref _source);
            reflector.Add<TileObject>(ref _target);
            reflector.Add(ref _startTime);
            reflector.Add(ref _startPos);
            reflector.Add(ref _world);
            reflector.Add(ref _maxRange);
            reflector.Add(ref _damage);
            reflector.Add(ref _distTravelled);
            reflector.Add(ref _lastParticleDist);
            reflector.Add(ref _exploded);
        }

        public override SFXTex Tex()
        {
            return SFXTex.Smoke;
        }
    }
}
