using UnityEngine;

namespace CupheadArsenal
{
    // The tracker orb's basic shot: an orb left in the air at the gun that zaps the
    // nearest enemy in reach once with a sun ray, then pops; with nothing in reach it
    // pops at the end of a short life.
    public class TrackerOrb : MonoBehaviour
    {
        private const float Reach = 1000f;
        private const float Life = 1.2f;

        private TrackerOrbWeapon owner;
        private DamageDealer dealer;
        private float t;

        public static TrackerOrb Spawn(TrackerOrbWeapon owner, Vector2 at)
        {
            GameObject go = new GameObject("tracker_orb");
            go.transform.position = at;
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sortingLayerName = ModWeapon.SortingLayer;
            sr.sortingOrder = ModWeapon.SortingOrder;
            SpriteAnim.On(go, "orb_idle");

            TrackerOrb o = go.AddComponent<TrackerOrb>();
            o.owner = owner;
            // Owned by the weapon's player and reported to the weapon, like the shots' dealers.
            o.dealer = new DamageDealer(TrackerOrbWeapon.Damage, 0f);
            o.dealer.PlayerId = owner.Player.id;
            o.dealer.OnDealDamage += owner.OnDealDamage;
            return o;
        }

        private void FixedUpdate()
        {
            t += CupheadTime.FixedDelta;
            var targets = SunTurret.Targets(transform.position, Reach, 1);
            if (targets.Count > 0) Zap(targets[0]);
            else if (t >= Life) Pop();
        }

        private void Zap(Collider2D target)
        {
            SunRay.Fire(transform.position, target);
            dealer.DamageMultiplier = ModWeapon.PlayerDamageMultiplier(owner != null ? owner.Player : null);
            dealer.DealDamage(target.gameObject);
            Pop();
        }

        private void Pop()
        {
            FX.Play("orb_pop", transform.position);
            Destroy(gameObject);
        }
    }
}
