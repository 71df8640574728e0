/*
 * Hurts a CandleFlame once per entry into this trigger. For each candle it tracks which of its
 * colliders are currently inside, so extra colliders or overlapping entries don't repeat damage.
 * Exits remove colliders and drop the candle when none remain. Disabling forgets everything.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Зона окружающей среды: полоса ветра или тени.
/// Урон наносится один раз за вход.
/// </summary>
[DisallowMultipleComponent]
public sealed class HazardZone : MonoBehaviour
{
    [SerializeField, Min(0f)] private float damage = 20f;
    private readonly Dictionary<CandleFlame, HashSet<Collider2D>> occupants = new();

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (GameManager.Instance == null || GameManager.Instance.State != GameState.Playing)
            return;
        CandleFlame candle = other.GetComponentInParent<CandleFlame>();
        if (candle == null || candle.Value <= 0f)
            return;
        if (!occupants.TryGetValue(candle, out HashSet<Collider2D> colliders))
        {
            colliders = new HashSet<Collider2D>();
            occupants.Add(candle, colliders);
        }
        // Colliders destroyed, disabled or deactivated while inside may never report an exit.
        // Without pruning, a stale entry would block damage on the next real entry.
        colliders.RemoveWhere(static collider =>
            collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy);
        bool firstCollider = colliders.Count == 0;
        // Damage applies only when the set was empty before this call and the collider is newly
        // added, so a duplicate enter adds nothing.
        if (colliders.Add(other) && firstCollider)
            candle.Hurt(damage);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        CandleFlame candle = other.GetComponentInParent<CandleFlame>();
        if (candle == null || !occupants.TryGetValue(candle, out HashSet<Collider2D> colliders))
            return;
        colliders.Remove(other);
        if (colliders.Count == 0)
            occupants.Remove(candle);
    }

    private void OnDisable()
    {
        occupants.Clear();
    }
}
