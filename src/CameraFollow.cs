/*
 * Third-person camera that orbits a target horizontally and can be steered with the mouse. After
 * resetDelay seconds without mouse input, it eases back behind the target's heading. The camera
 * position is the target position plus the offset rotated by the yaw, then smoothed, held within
 * maxDistance and kept at least minHeight above the target. The cursor is locked at start, and
 * target must be set, since every step reads it.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [Header("Follow Settings")]
    public Transform target;
    public Vector3 offset = new Vector3(0, 5, -10);
    public float smoothSpeed = 5f;
    public float maxDistance = 20f;
    public float minHeight = 2f;

    [Header("Rotation Settings")]
    public float mouseSensitivity = 100f;
    public float resetDelay = 2f;

    private float yaw;
    private float lastMouseMovementTime;

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }

    void FixedUpdate()
    {
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;

        // The threshold applies after scaling, so tiny mouse jitter neither moves the yaw nor
        // restarts the reset timer.
        if (Mathf.Abs(mouseX) > 0.01f)
        {
            yaw += mouseX;
            lastMouseMovementTime = Time.time;
        }
        else if (Time.time - lastMouseMovementTime > resetDelay)
        {
            float targetYaw = target.eulerAngles.y;
            // LerpAngle takes the short way around 0/360, so the easing never spins the long way
            // around.
            yaw = Mathf.LerpAngle(yaw, targetYaw, smoothSpeed * Time.deltaTime);
        }

        Quaternion rotation = Quaternion.Euler(0, yaw, 0);
        // With the default offset and yaw 0, the camera aims 10 units behind the target along
        // world -Z and 5 units up, about 11.2 units away and so within the default maxDistance of
        // 20.
        Vector3 desiredPosition = target.position + rotation * offset;

        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);

        if (Vector3.Distance(target.position, smoothedPosition) > maxDistance)
        {
            Vector3 directionToCamera = (smoothedPosition - target.position).normalized;
            // Pulls the point back onto the sphere of radius maxDistance while keeping its
            // direction from the target.
            smoothedPosition = target.position + directionToCamera * maxDistance;
        }

        // The height floor is applied after the distance clamp, so raising the camera here can
        // leave it slightly past maxDistance.
        if (smoothedPosition.y < target.position.y + minHeight)
        {
            smoothedPosition.y = target.position.y + minHeight;
        }

        transform.position = smoothedPosition;

        transform.LookAt(target);
    }
}
