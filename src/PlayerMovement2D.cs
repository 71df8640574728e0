/*
 * Moves the candle's Rigidbody2D from the keyboard on each Update, and only while the game is
 * Playing. Horizontal speed is written directly, and a jump needs the grounded flag. Releasing
 * space early scales the remaining upward speed by jumpCut. Collision callbacks set and clear that
 * flag.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Управление свечой: A/D или стрелки — ходьба, пробел — прыжок
/// (отпустил раньше — прыжок ниже).
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public sealed class PlayerMovement2D : MonoBehaviour
{
    [SerializeField, Min(0f)] private float moveSpeed = 5f;
    [SerializeField, Min(0f)] private float jumpSpeed = 7f;

    [Tooltip("Какая доля подъёма остаётся, если пробел отпущен в прыжке")]
    [SerializeField, Min(0f)] private float jumpCut = 0.4f;

    private Rigidbody2D body;
    private bool grounded;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null || GameManager.Instance == null
            || GameManager.Instance.State != GameState.Playing)
            return;

        float direction = 0f;
        if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed) direction -= 1f;
        if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed) direction += 1f;

        Vector2 velocity = body.linearVelocity;
        velocity.x = direction * moveSpeed;
        if (keyboard.spaceKey.wasPressedThisFrame && grounded)
        {
            velocity.y = jumpSpeed;
            grounded = false;
        }
        else if (keyboard.spaceKey.wasReleasedThisFrame && velocity.y > 0f)
        {
            // With the defaults a jump starts at 7 upward; releasing space while still rising at 7
            // leaves 7 × 0.4 = 2.8.
            velocity.y *= jumpCut;
        }
        body.linearVelocity = velocity;
    }

    private void OnCollisionStay2D(Collision2D hit)
    {
        // Ground is a contact whose normal y is above 0.65, the mirror of TrialPlatform's rule.
        for (int i = 0; i < hit.contactCount; i++)
            if (hit.GetContact(i).normal.y > 0.65f) grounded = true;
    }

    private void OnCollisionExit2D(Collision2D hit)
    {
        // Leaving any collider clears the flag; the next stay contact whose normal points up sets
        // it again.
        grounded = false;
    }
}
