using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>One shape the storm drops, and what it does when it lands or gets hit.</summary>
    public class StormDrop
    {
        public string sheet;
        public string death;
        public float fan;
        /// <summary>
        /// Fields left at default give a single 4.2 damage pea straight down every 0.12 s.
        /// </summary>
        public float damage = 4.2f;
        public float scale = 0.7f;
        public float homing;
        public float spin;
        public float gravity;
        public bool face = true;
        /// <summary>
        /// This is the number of times a drop bounces off the ground before it dies.
        /// </summary>
        public int bounces;
        public bool explode;
        public float interval = 0.12f;
        public float speed = 1250f;
        public int count = 1;
        public Color tint = Color.white;
        /// <summary>Hit radius at a scale of 0.7; it grows and shrinks with the drop's scale.</summary>
        public float radius = 18f;
    }
}
