/*
 * Makes an idle character drift around: it waits a random interval, then walks to a nearby tile in
 * a straight line, and waits again after arriving or bumping into someone. MovingSomewhere,
 * LastMoved and the wait interval are the goal's state, and all three pass through Reflect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CoreLib;

namespace ZombieApocalypse {

    class Wander : Goal {

        public override GoalType GetGoalType() {
            return GoalType.Wander;
        }

        public Wander() {
        }

        public override void Reflect(Reflector reflector, Character character) {
            base.Reflect(reflector, character);
            reflector.Add(ref MovingSomewhere);
            reflector.Add(ref LastMoved);
            reflector.Add(ref _timeBetweenWanders);
        }

        public override void OnActivate(Character character, Goal parent) {
            base.OnActivate(character, parent);
            // The interval is chosen once per activation, between 1 and 5 seconds; a random value
            // of 0.5 gives 3 seconds.
            _timeBetweenWanders = TimeSpan.FromSeconds(1 + 4 * MathUtil.RandomFloat());
            LastMoved = Session.Instance.Time;
            character.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
        }

        public override void OnDeactivate(Character character, Goal parent) {
            character.HaltMovement();
            base.OnDeactivate(character, parent);
        }

        public override void Update(Character character, Goal parent) {
            if (MovingSomewhere) {
                if (character.IsFinishedRoute()) {
                    StopMoving(character);
                }
            } else {
                if (Session.Instance.Time - LastMoved >= _timeBetweenWanders) {
                    MoveSomewhere(character);
                }
            }
            base.Update(character, parent);
        }

        /// <summary>
        /// Candidates are the four axis directions at distances 1 and 2. A failed candidate is
        /// removed, so each is tried at most once. If none is passable, LastMoved is reset and the
        /// full wait starts again.
        /// </summary>
        void MoveSomewhere(Character character) {
            _somewheres.Clear();
            _somewheres.Add(new TerrainCoord(-1, 0));
            _somewheres.Add(new TerrainCoord(1, 0));
            _somewheres.Add(new TerrainCoord(0, -1));
            _somewheres.Add(new TerrainCoord(0, 1));
            _somewheres.Add(new TerrainCoord(-2, 0));
            _somewheres.Add(new TerrainCoord(2, 0));
            _somewheres.Add(new TerrainCoord(0, -2));
            _somewheres.Add(new TerrainCoord(0, 2));
            var curTile = character.Tile;
            while (_somewheres.Count > 0) {
                // Rand.Next() is never negative, so the remainder is always a valid index.
                var j = MathUtil.Rand.Next() % _somewheres.Count;
                var dest = curTile + _somewheres[j];
                if (IsPassable(character, curTile, dest)) {
                    // Plays an idle voice on about a quarter of moves.
                    if (MathUtil.RandomChoice(SoundProbability)) {
                        character.PlayVoiceSoundFromList(SoundManager.ZombieIdleSounds);
                    }
                    character.MoveToTile(MovementType.Walk, dest);
                    MovingSomewhere = true;
                    return;
                }
                _somewheres.RemoveAt(j);
            }
            LastMoved = Session.Instance.Time;
        }

        /// <summary>
        /// Steps one tile at a time toward dest, checking each tile after the start, including dest
        /// itself. From (5,5) to (7,5) it checks (6,5) and then (7,5).
        /// </summary>
        bool IsPassable(Character character, TerrainCoord cur, TerrainCoord dest) {
            var terrain = Terrain.Instance;
            while (cur != dest) {
                cur.X += dest.X < cur.X ? -1 : dest.X > cur.X ? 1 : 0;
                cur.Y += dest.Y < cur.Y ? -1 : dest.Y > cur.Y ? 1 : 0;
                if (terrain.IsImpassable(cur.X, cur.Y, 3, character, null)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any character collision ends the walk and restarts the wait.
        /// </summary>
        public override void OnCollisionWithCharacter(Character character, Goal parent, Character other) {
            StopMoving(character);
        }

        void StopMoving(Character character) {
            LastMoved = Session.Instance.Time;
            MovingSomewhere = false;
            character.HaltMovement();
            character.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
        }

        /// <summary>
        /// A single static list shared by every Wander instance; MoveSomewhere refills it on each
        /// call.
        /// </summary>
        static List<TerrainCoord> _somewheres = new List<TerrainCoord>();

        bool MovingSomewhere;
        TimeSpan LastMoved;
        TimeSpan _timeBetweenWanders;


        static float SoundProbability = 0.25f;
    }
}
