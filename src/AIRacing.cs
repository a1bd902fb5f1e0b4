/*
 * Drives an AI racer around a looping list of waypoints using Rigidbody forces. Each physics step
 * runs movement first and then picks a new random speed, so movement always uses the speed chosen
 * on the step before. Start must run before the first step, because it caches the Rigidbody and
 * sets the starting speed to forwardSpeed.
 */
using UnityEngine;

public class AIRacing : MonoBehaviour
{
    public LayerMask targetLayer;
    public Transform[] waypoints;

    public float forwardSpeed = 100f;
    public float turnSpeed = 5f;
    public float detectionRadius = 50f;
    public float rammingForce = 500f;
    public float waypointThreshold = 5f;
    public float waypointDeviation = 2f;
    public float speedVariation = 20f;

    private Transform target;
    private Rigidbody rb;
    private int currentWaypointIndex = 0;
    private float currentSpeed;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        currentSpeed = forwardSpeed;
    }

    private void FixedUpdate()
    {
        HandleMovement();
        AdjustSpeed();
    }

    private void HandleMovement()
    {
        FollowWaypoints();
        // Adds Physics.gravity as an acceleration on every physics step.
        rb.AddForce(Physics.gravity, ForceMode.Acceleration); // Apply gravity
    }

    private void FollowWaypoints()
    {
        // With no waypoints the racer neither steers nor drives; only the gravity force in
        // HandleMovement still applies.
        if (waypoints.Length == 0) return;

        Transform targetWaypoint = waypoints[currentWaypointIndex];

        // Apply deviation
        Vector3 deviation = new Vector3(
            Random.Range(-waypointDeviation, waypointDeviation),
            0,
            Random.Range(-waypointDeviation, waypointDeviation)
        );
        // A new offset is rolled on every step, so the aim point jitters by up to
        // ±waypointDeviation on X and Z. For example, with the default of 2, each step picks a
        // point inside a 4 by 4 square around the waypoint.
        Vector3 adjustedWaypoint = targetWaypoint.position + deviation;

        // Calculate direction to the adjusted waypoint
        Vector3 direction = (adjustedWaypoint - transform.position).normalized;
        float targetAngle = Vector3.SignedAngle(transform.forward, direction, Vector3.up);

        // Smoothly rotate towards the waypoint
        Quaternion targetRotation = Quaternion.LookRotation(direction);
        // The Slerp factor is a fixed fraction per step rather than an angular speed. For example,
        // turnSpeed 5 with a 0.02 s step closes 10% of the remaining angle each step.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, turnSpeed * Time.fixedDeltaTime);

        // Move forward
        Vector3 moveDirection = transform.forward * currentSpeed;
        rb.AddForce(moveDirection, ForceMode.Acceleration);

        // Check if waypoint is reached (proximity-based)
        if (Vector3.Distance(transform.position, adjustedWaypoint) < waypointThreshold)
        {
            // The reach test uses this step's jittered point, so it can pass one step and fail the
            // next. The modulo sends the racer from the last waypoint back to index 0.
            currentWaypointIndex = (currentWaypointIndex + 1) % waypoints.Length; // Loop waypoints
        }
    }

    /// <summary>
    /// Rolls a new speed on every step, within forwardSpeed ± speedVariation. With the defaults
    /// that is anywhere from 80 to 120.
    /// </summary>
    private void AdjustSpeed()
    {
        // Introduce variability in speed
        currentSpeed = forwardSpeed + Random.Range(-speedVariation, speedVariation);
    }
}
