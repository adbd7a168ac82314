// Plain stand-in for the game's supers: the factory the weapon manager calls with the player's
// super, and the stock supers in plain form (a beam, a spell of invulnerability, a blast). Each
// holds the player still while it plays (the invincible one only through its intro), then hands
// the player back to the weapon manager.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractPlayerSuper : MonoBehaviour
{
    protected LevelPlayerController player;
    protected Super super;
    protected bool isChaliceSuper;
    // One picture per character; spriteRenderer is the one shown.
    protected SpriteRenderer cuphead;
    protected SpriteRenderer mugman;
    protected SpriteRenderer chalice;
    protected SpriteRenderer spriteRenderer;

    public static AbstractPlayerSuper Create(Super super, LevelPlayerController player)
    {
        var go = new GameObject("PlayerSuper_" + super);
        go.SetActive(false);
        go.transform.position = player.transform.position;
        AbstractPlayerSuper s = go.AddComponent<StockSuper>();
        s.player = player;
        s.super = super;
        s.isChaliceSuper = player.stats != null && player.stats.isChalice;
        s.cuphead = Picture(go.transform, "Cuphead");
        s.mugman = Picture(go.transform, "Mugman");
        s.chalice = Picture(go.transform, "Chalice");
        string who = PlayerDeathEffect.CharacterOf(player.id, s.isChaliceSuper);
        s.spriteRenderer = who == "chalice" ? s.chalice : who == "mugman" ? s.mugman : s.cuphead;
        foreach (SpriteRenderer r in new[] { s.cuphead, s.mugman, s.chalice })
            r.gameObject.SetActive(r == s.spriteRenderer);
        go.SetActive(true);
        return s;
    }

    private static SpriteRenderer Picture(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<SpriteRenderer>();
    }

    // Gives the player back and goes.
    protected void End()
    {
        if (player != null)
        {
            player.UnpauseAll(false);
            player.weaponManager.EndSuperFromSuper();
        }
        Destroy(gameObject);
    }
}

public class StockSuper : AbstractPlayerSuper
{
    public const float Intro = 0.4f;
    public const float BeamTime = 1.2f;
    public const float BeamTick = 0.1f;
    public const float BeamDamage = 4f;
    public const float BeamRadius = 60f;
    public const float InvincibleTime = 4f;
    public const float BlastDamage = 60f;

    private void Start()
    {
        StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        AudioManager.Play("player_super_start");
        player.PauseAll();
        yield return CupheadTime.WaitForSeconds(this, Intro);
        switch (super)
        {
            case Super.super_invincible:
                // Free to move, untouchable for a while.
                player.UnpauseAll(false);
                player.stats.Invulnerable = InvincibleTime;
                yield return CupheadTime.WaitForSeconds(this, InvincibleTime);
                break;
            case Super.super_blast:
                Blast();
                yield return CupheadTime.WaitForSeconds(this, 0.3f);
                break;
            default:
                yield return Beam();
                break;
        }
        End();
    }

    private DamageDealer Dealer(float damage, float rate)
    {
        var d = new DamageDealer(damage, rate, DamageDealer.DamageSource.Super, false, true, true);
        d.PlayerId = player.id;
        d.DamageMultiplier = PlayerManager.DamageMultiplier;
        new MeterScoreTracker(MeterScoreTracker.Type.Super).Add(d);
        return d;
    }

    // A beam along the aim, hurting every enemy on it each tick.
    private IEnumerator Beam()
    {
        DamageDealer d = Dealer(BeamDamage, BeamTick * 0.9f);
        Vector2 from = player.weaponManager.GetBulletPosition();
        Vector2 dir = player.weaponManager.Aim;
        float t = 0f, tick = 0f;
        while (t < BeamTime)
        {
            float dt = CupheadTime.Delta;
            t += dt;
            tick -= dt;
            d.FixedUpdate();
            if (tick <= 0f)
            {
                tick = BeamTick;
                var seen = new HashSet<GameObject>();
                foreach (RaycastHit2D h in Physics2D.CircleCastAll(from, BeamRadius, dir, 3000f))
                    if (h.collider != null && h.collider.CompareTag("Enemy") && seen.Add(h.collider.gameObject))
                        d.DealDamage(h.collider.gameObject);
            }
            yield return null;
        }
    }

    // One hit on every enemy on screen.
    private void Blast()
    {
        DamageDealer d = Dealer(BlastDamage, 10f);
        foreach (DamageReceiver r in AbstractProjectile.FindOverlapScreenDamageReceivers())
            d.DealDamage(r.gameObject);
        if (CupheadLevelCamera.Current != null) CupheadLevelCamera.Current.Shake(20f, 0.6f);
    }
}
