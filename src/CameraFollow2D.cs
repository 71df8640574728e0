/*
 * Each frame, after other updates, moves this object toward the target's position plus the offset,
 * easing by a frame-rate-scaled interpolation and optionally clamping x and y to fixed level
 * limits. Nothing moves while the target is unset.
 */
using UnityEngine;

public class CameraFollow2D : MonoBehaviour
{
    [Tooltip("Кого сопровождаем — перетащить игрока")]
    [SerializeField] private Transform target;

    [Tooltip("Смещение камеры относительно цели (обычно z = -10)")]
    [SerializeField] private Vector3 offset = new Vector3(0f, 0f, -10f);

    [Tooltip("Плавность: больше = резче, меньше = мягче. 5–10 — норм")]
    [SerializeField] private float smoothSpeed = 7f;

    [Tooltip("Жёсткие границы уровня, если нужны. Поставьте галочки.")]
    [SerializeField] private bool useBounds = false;
    [SerializeField] private float minX, maxX, minY, maxY;

    private void LateUpdate()
    {
        if (target == null) return;

        Vector3 desired = target.position + offset;
        // Vector3.Lerp clamps its factor to 0–1, so at 7 and 60 fps about 0.12 of the remaining
        // gap closes each frame. A factor of 1 or more snaps straight to the desired position.
        Vector3 smoothed = Vector3.Lerp(transform.position, desired, smoothSpeed * Time.deltaTime);

        if (useBounds)
        {
            smoothed.x = Mathf.Clamp(smoothed.x, minX, maxX);
            smoothed.y = Mathf.Clamp(smoothed.y, minY, maxY);
        }

        transform.position = smoothed;
    }
}
