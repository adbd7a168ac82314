using UnityEngine;

namespace CupheadArsenal
{
    // The tracker orb's EX: a comet that flies along its facing, hits an enemy and dies by
    // the default collision rules, and dies once it has flown its range.
    public class OrbComet : ModProjectile
    {
        public float speed;
        public float range;

        private float flown;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (dead) return;
            float step = speed * CupheadTime.FixedDelta;
            transform.position += transform.right * step;
            flown += step;
            if (flown >= range) Die();
        }

        protected override void OnCollisionEnemy(GameObject hit, CollisionPhase phase)
        {
            base.OnCollisionEnemy(hit, phase);
            if (phase == CollisionPhase.Enter) Hit(hit);
        }
    }
}
