using UnityEngine;

/// <summary>
/// Движущаяся платформа испытания. Kinematic-тело, в FixedUpdate — MovePosition по маршруту
/// туда-обратно; игрока, стоящего сверху, платформа везёт по горизонтали.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public sealed class TrialPlatform : MonoBehaviour
{
    [SerializeField, Min(0.1f)] private float seconds = 4f;
    [SerializeField] private Vector2 travel;

    private Vector2 origin;
    private float elapsed;
    private Rigidbody2D platform;
    private Rigidbody2D rider; // игрок, стоящий на платформе

    private void Awake()
    {
        // The body is added here and made kinematic so MovePosition drives it and contacts do not
        // push it.
        platform = gameObject.AddComponent<Rigidbody2D>();
        platform.bodyType = RigidbodyType2D.Kinematic;
        origin = platform.position;
    }

    private void FixedUpdate()
    {
        elapsed += Time.fixedDeltaTime;
        float t = Mathf.PingPong(elapsed / seconds, 1f);
        // seconds is one leg of the trip, eased at both ends. With 4 s and travel (6,0), at 2 s
        // the platform is 3 units out.
        Vector2 next = origin + travel * Mathf.SmoothStep(0f, 1f, t);
        // Пассажира везём только по горизонтали, пока он не прыгает вверх.
        if (rider != null && rider.linearVelocity.y < 1f)
            rider.position += Vector2.right * (next.x - platform.position.x);
        platform.MovePosition(next);
    }

    private void OnCollisionStay2D(Collision2D hit)
    {
        if (hit.rigidbody == null || !hit.rigidbody.TryGetComponent<PlayerMovement2D>(out _)) return;
        // Reset on every stay and set only by a contact whose normal y is below -0.65, about 49
        // degrees from vertical, so side contacts do not carry.
        rider = null;
        for (int i = 0; i < hit.contactCount; i++)
            if (hit.GetContact(i).normal.y < -0.65f) rider = hit.rigidbody;
    }

    private void OnCollisionExit2D(Collision2D hit)
    {
        if (hit.rigidbody == rider) rider = null;
    }
}
