/*
 * Chases the CandleFlame at constant speed while it is within the detection radius and the game is
 * Playing. On trigger contact it hurts the flame, at most once per cooldown. The candle is looked
 * up lazily, and the frame it is found the moth does not move.
 */
using UnityEngine;

public class ShadowMoth : MonoBehaviour
{
    [Header("Преследование")]
    [SerializeField] private float chaseSpeed = 1.5f;
    [SerializeField] private float detectionRadius = 6f;

    [Header("Урон свече")]
    [SerializeField] private float damage = 20f;
    [SerializeField] private float damageCooldown = 2f;

    private Transform player;
    /// <summary>
    /// Damage happens only on entering, so staying in contact never repeats it. For example, a hit
    /// at t = 10 with a cooldown of 2 ignores any entry before t = 12.
    /// </summary>
    private float nextDamageTime = 0f;

    private void Update()
    {
        if (player == null)
        {
            CandleFlame flame = FindFirstObjectByType<CandleFlame>();
            if (flame != null) player = flame.transform;
            return;
        }

        if (GameManager.Instance == null
            || GameManager.Instance.State != GameState.Playing)
            return;

        float distance = Vector2.Distance(transform.position, player.position);
        // Outside the radius the moth simply stops where it is. It never returns to a start point.
        if (distance > detectionRadius) return;

        transform.position = Vector2.MoveTowards(
            transform.position,
            player.position,
            chaseSpeed * Time.deltaTime
        );
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (GameManager.Instance == null
            || GameManager.Instance.State != GameState.Playing)
            return;

        CandleFlame flame = other.GetComponentInParent<CandleFlame>();
        if (flame == null) return;

        if (Time.time >= nextDamageTime)
        {
            flame.Hurt(damage);
            nextDamageTime = Time.time + damageCooldown;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0f, 0f, 0.3f);
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
