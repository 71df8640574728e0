/*
 * Moves the object back and forth between two points captured in Start, following a ping-pong of
 * global time. If either point is missing, it logs a warning and disables itself instead.
 */
using UnityEngine;

public class MovingPlatform2D : MonoBehaviour
{
    [Header("Точки маршрута (дочерние пустые объекты)")]
    [SerializeField] private Transform pointA;
    [SerializeField] private Transform pointB;

    [Header("Настройки")]
    [Tooltip("Секунды на полный путь от точки до точки")]
    [SerializeField] private float travelTime = 3f;

    private Vector3 posA;
    private Vector3 posB;
    private bool initialized = false;

    private void Start()
    {
        if (pointA == null || pointB == null)
        {
            Debug.LogWarning("MovingPlatform2D на " + name + ": не заданы PointA/PointB");
            enabled = false;
            return;
        }

        // Copied once, so moving the point objects afterwards, even as children riding along,
        // leaves the route unchanged.
        posA = pointA.position;
        posB = pointB.position;
        transform.position = posA;
        initialized = true;
    }

    private void Update()
    {
        if (!initialized) return;

        // Travel time is floored at 0.1 s. For example, with travelTime 3 and Time.time 4.5,
        // PingPong(1.5, 1) is 0.5, halfway back toward A.
        float t = Mathf.PingPong(Time.time / Mathf.Max(0.1f, travelTime), 1f);
        transform.position = Vector3.Lerp(posA, posB, t);
    }

    private void OnDrawGizmosSelected()
    {
        if (pointA == null || pointB == null) return;
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(pointA.position, pointB.position);
        Gizmos.DrawWireSphere(pointA.position, 0.2f);
        Gizmos.DrawWireSphere(pointB.position, 0.2f);
    }
}
