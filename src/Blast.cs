/*
 * Deals one area hit. It builds a single dealer for the owner, with the player's damage multiplier
 * and meter tracking for EX or Super sources. It then strikes each enabled enemy receiver whose
 * collider overlaps the circle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CupheadArsenal
{
    // Damages every enemy receiver within a radius once.
    public static class Blast
    {
        public static void At(AbstractPlayerController owner, Vector2 at, float radius,
                              float damage, DamageDealer.DamageSource source, Func<DamageReceiver, bool> filter = null)
        {
            DamageDealer d = new DamageDealer(damage, 10f, source, false, true, true);
            d.PlayerId = owner.id;
            d.DamageMultiplier = ModWeapon.PlayerDamageMultiplier(owner);
            if (source == DamageDealer.DamageSource.Ex)
                new MeterScoreTracker(MeterScoreTracker.Type.Ex).Add(d);
            if (source == DamageDealer.DamageSource.Super)
                new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(d);

            // A receiver with several colliders in range is hit once. It joins the set before the
            // filter runs, so a rejected receiver is not tried again through another collider.
            HashSet<DamageReceiver> hit = new HashSet<DamageReceiver>();
            foreach (Collider2D c in Physics2D.OverlapCircleAll(at, radius))
            {
                if (c == null || !c.CompareTag("Enemy")) continue;
                DamageReceiver r = c.GetComponent<DamageReceiver>() ?? c.GetComponent<DamageReceiverChild>()?.Receiver;
                if (r == null || !r.enabled || !hit.Add(r)) continue;
                if (filter != null && !filter(r)) continue;
                d.DealDamage(c.gameObject);
            }
        }
    }
}
