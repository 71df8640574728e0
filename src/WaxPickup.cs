using UnityEngine;

/// <summary>
/// Воск: при касании один раз восстанавливает пламя свечи и исчезает.
/// </summary>
[DisallowMultipleComponent]
public sealed class WaxPickup : MonoBehaviour
{
    [SerializeField, Min(0f)] private float restoreAmount = 25f;
    /// <summary>
    /// Destroy takes effect at frame end, so this blocks a second pickup from another collider in
    /// the same frame.
    /// </summary>
    private bool collected;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (collected || GameManager.Instance == null
            || GameManager.Instance.State != GameState.Playing)
            return;

        // GetComponentInParent walks up from the collider to the body that owns it,
        // exactly like ExitAltar.
        CandleFlame flame = other.GetComponentInParent<CandleFlame>();
        // A burnt-out candle cannot collect wax.
        if (flame == null || flame.Value <= 0f)
            return;

        collected = true;
        flame.Restore(restoreAmount);
        Destroy(gameObject);
    }
}
