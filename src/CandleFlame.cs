using UnityEngine;

/// <summary>
/// Живое пламя свечи: сгорает во время игры, гаснет от ветра, теней и моли,
/// возвращается воском. Погасло — забег проигран.
/// </summary>
public sealed class CandleFlame : MonoBehaviour
{
    [Tooltip("Полное пламя. Воск возвращает 25 — четверть.")]
    [SerializeField, Min(1f)] private float maxFlame = 100f;

    [Tooltip("Сколько пламени сгорает за секунду игры")]
    [SerializeField, Min(0f)] private float burnPerSecond = 2f;

    [Tooltip("Ниже этой высоты свеча упала в пропасть")]
    [SerializeField] private float pitY = -6f;

    public float Value { get; private set; }
    public float Normalized => Value / maxFlame;

    private void Awake()
    {
        Value = maxFlame;
    }

    private void Update()
    {
        if (GameManager.Instance == null || GameManager.Instance.State != GameState.Playing)
            return;

        // Scaled time: the flame does not burn while paused.
        Hurt(burnPerSecond * Time.deltaTime);
        if (transform.position.y < pitY) Hurt(Value);
    }

    public void Hurt(float amount)
    {
        SetValue(Value - amount);
    }

    public void Restore(float amount)
    {
        SetValue(Value + amount);
    }

    private void SetValue(float value)
    {
        Value = Mathf.Clamp(value, 0f, maxFlame);
        if (Value <= 0f && GameManager.Instance != null && GameManager.Instance.State == GameState.Playing)
            GameManager.Instance.Lose();
    }
}
