using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Plays her: presses buttons on a VirtualPad, and the game's own controller does
    /// the rest, exactly as it does for a human.
    /// </summary>
    public class HelperBrain : MonoBehaviour
    {
        /// <summary>Chance that she notices a given incoming shot at all.</summary>
        public const float DodgeSkill = 0.8f;

        private LevelPlayerController me;
        private LevelPlayerController summoner;
        private readonly VirtualPad pad = new VirtualPad();
        private int tapAction = -1;
        private float tapRelease;

        private float exTimer;
        private float hopTimer;
        private float thinkTimer;
        private float desiredSide = 1;
        private float dodgeLock;
        private float idleTimer;
        private float duckTimer;
        private bool walking;

        public void Init(LevelPlayerController me, LevelPlayerController summoner)
        {
            this.me = me;
            this.summoner = summoner;

            // Her input now reads from this pad; OnDestroy drops the mapping.
            InputPatches.Sources[Helper.Input] = pad;

            exTimer = Random.Range(3, 6f);
            hopTimer = Random.Range(1.5f, 4);
            desiredSide = Random.value < .5f ? -1 : 1;
        }

        private void OnDestroy()
        {
            // Nobody feeds her input once the brain is gone.
            InputPatches.Sources.Remove(Helper.Input);
        }

        private void Tap(int action, float hold = 0.06f)
        {
            // Only one tap is tracked, so one still held is let go before the new one.
            if (tapAction >= 0 && tapAction != action) pad.Set(tapAction, false);
            pad.Set(action, true);
            tapAction = action;
            tapRelease = hold;
        }

        private void FixedUpdate()
        {
            // Does nothing before the level starts or after she dies, leaving the pad as it was.
            if (me == null || !me.levelStarted || me.IsDead) return;
            float dt = Time.fixedDeltaTime;

            // The level is over: let go of everything.
            if (Level.Current == null || Level.Current.Ending)
            {
                pad.Set(Actions.Shoot, false);
                pad.Set(Actions.Lock, false);
                pad.x = pad.y = 0;
                return;
            }

            // Releases a tapped button once its hold time runs out; only one tap is tracked at a
            // time, so a new Tap lets go of the old one and takes over the timer.
            if (tapAction >= 0)
            {
                tapRelease -= dt;
                if (tapRelease <= 0) { pad.Set(tapAction, false); tapAction = -1; }
            }
            dodgeLock -= dt;
            exTimer -= dt;
            hopTimer -= dt;
            thinkTimer -= dt;
            idleTimer -= dt;
            duckTimer -= dt;

            Vector2 pos = me.center;
            var threat = BasicShot.Nearest(pos);
            // With the summoner gone or dead she keeps station around her own position.
            Vector2 summonerCenter = summoner != null && !summoner.IsDead ? (Vector2)summoner.center : pos;

            // Run before the other choices so a dodge can set duckTimer and dodgeLock in the same
            // step.
            Dodge(pos, dt);

            // Ducking under a shot at head height; the gun keeps firing.
            if (duckTimer > 0)
            {
                pad.Set(Actions.Lock, false);
                pad.x = 0;
                pad.y = -1;
                // While ducking she fires only when a target exists.
                pad.Set(Actions.Shoot, threat.HasValue);
                return;
            }

            // Where she wants to be: beside the summoner, on a side she changes now and
            // then, keeping clear of the nearest target; now and then she idles.
            if (thinkTimer <= 0)
            {
                thinkTimer = Random.Range(0.8f, 1.6f);
                if (Random.value < .25f) desiredSide = -desiredSide;
                if (Random.value < .12f) idleTimer = Random.Range(.3f, .7f);
            }
            float target = summonerCenter.x + desiredSide * 150;
            if (threat.HasValue && Mathf.Abs(threat.Value.x - target) < 300)
                target = threat.Value.x + Mathf.Sign(pos.x - threat.Value.x + .01f) * 340;
            // Kept 60 inside each edge of the level.
            target = Mathf.Clamp(target, Level.Current.Left + 60, Level.Current.Right - 60);

            float distX = target - pos.x;
            // Hysteresis so she doesn't twitch across the idle threshold.
            walking = walking ? Mathf.Abs(distX) > 40 : Mathf.Abs(distX) > 140 && idleTimer <= 0;
            // The dodge's own stick input is left alone until the lock falls to .15.
            if (dodgeLock > .15f) return;   // a dodge is still under way

            if (walking || !threat.HasValue)
            {
                pad.Set(Actions.Lock, false);
                pad.x = walking ? Mathf.Sign(distX) : 0;
                pad.y = 0;
            }
            else
            {
                // Aim at the target, snapped to the eight directions; on the ground the
                // lock keeps her in place.
                var to = (Vector2)threat.Value - pos;
                // Rounds the angle to the nearest 45 degrees; a target up and right at 40 degrees
                // snaps to 45, giving x 1 and y 1.
                float snapped = Mathf.RoundToInt(Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg / 45) * 45 * Mathf.Deg2Rad;
                pad.Set(Actions.Lock, me.motor.Grounded);
                pad.x = Mathf.Round(Mathf.Cos(snapped));
                pad.y = Mathf.Round(Mathf.Sin(snapped));
                // No downward aim on the ground.
                if (pad.y < 0 && me.motor.Grounded) pad.y = 0;
            }
            pad.Set(Actions.Shoot, threat.HasValue);

            // Now and then a hop, as a player would.
            if (hopTimer <= 0 && me.motor.Grounded && dodgeLock <= 0)
            {
                hopTimer = Random.Range(3, 6f);
                if (Random.value < .4f) Tap(Actions.Jump, Random.Range(.08f, .2f));
            }

            // Specials only with a target, and not during a dodge or another tap.
            var stats = me.stats;
            if (threat.HasValue && dodgeLock <= 0 && tapAction < 0)
            {
                // A full meter goes into her super at once.
                if (stats.SuperMeter >= stats.SuperMeterMax
                    && Helper.Loadout.super != Super.None)
                    Tap(Actions.Super);
                else if (stats.CanUseEx && exTimer <= 0)
                {
                    // EX is paced by a timer.
                    exTimer = Random.Range(4, 8f);
                    Tap(Actions.Super);
                }
            }
        }

        /// <summary>Enemy shots seen last frame, by instance id, for their velocity; and
        /// whether she noticed each one.</summary>
        private Dictionary<int, Vector2> seen = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, bool> noticed = new Dictionary<int, bool>();

        private void Dodge(Vector2 pos, float dt)
        {
            var now = new Dictionary<int, Vector2>();
            // Only shots within 520 are looked at.
            foreach (var c in Physics2D.OverlapCircleAll(pos, 520))
            {
                if (c == null || !c.CompareTag("EnemyProjectile")) continue;
                int id = c.GetInstanceID();
                var at = (Vector2)c.bounds.center;
                now[id] = at;

                // A shot needs a position from the last step before its velocity is known, so it
                // is first judged one step after it appears.
                if (dodgeLock > 0 || !seen.TryGetValue(id, out var was)) continue;
                var vel = (at - was) / dt;
                var toMe = pos - at;
                float approach = Vector2.Dot(vel, toMe.normalized);
                if (approach < 80) continue;                       // not coming this way
                // Seconds until the shot's edge reaches her at its current closing speed.
                float reach = (toMe.magnitude - c.bounds.extents.magnitude) / approach;
                if (reach > Random.Range(0.28f, 0.42f)) continue;  // still far off
                // How far the shot's line passes from her; clear misses are left alone.
                float miss = Mathf.Abs(toMe.x * vel.y - toMe.y * vel.x) / Mathf.Max(1, vel.magnitude);
                if (miss > 70 + c.bounds.extents.magnitude) continue;

                if (!noticed.TryGetValue(id, out bool sees))
                {
                    // The roll is made once per shot, so a missed shot stays unseen on later
                    // steps.
                    noticed[id] = sees = Random.value < DodgeSkill;
                    // Clearing forgets every roll, so shots still in flight get rolled again.
                    if (noticed.Count > 300) noticed.Clear();      // keep it small
                }
                if (!sees) continue;

                bool shallow = Mathf.Abs(vel.y) < Mathf.Abs(vel.x) * 0.6f;
                pad.Set(Actions.Lock, false);
                // Shallow means its path is under about 31 degrees from level.
                if (shallow && c.bounds.center.y > pos.y + 15 && me.motor.Grounded)
                    duckTimer = Mathf.Max(0.2f, reach + 0.15f);
                else if (shallow && me.motor.Grounded)
                {
                    // A low shot: jump it.
                    Tap(Actions.Jump, .3f);
                    pad.x = 0;
                }
                else
                {
                    pad.x = Mathf.Sign(pos.x - c.bounds.center.x + .01f);   // dash AWAY from it
                    pad.y = 0;
                    Tap(Actions.Dash);
                }
                dodgeLock = Random.Range(0.3f, .45f);
                // Only the first shot she reacts to is handled per step.
                break;
            }
            // Shots no longer in range drop out of the last-step positions here.
            seen = now;
        }
    }
}
