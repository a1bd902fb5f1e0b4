/*
 * Player kart driven by the vertical and horizontal input axes through Rigidbody acceleration
 * forces. Each physics step first casts a short ray downward to decide whether the kart is
 * grounded. Only a grounded kart takes driving and boost input; an airborne kart instead gets
 * extra downward force. Holding Left Shift boosts, which also lowers drag, while Space only
 * toggles a drift flag. Two AudioSources are added at start, one looping the boost sound and one
 * switching between the idle and acceleration loops.
 */
using UnityEngine;

public class KartController : MonoBehaviour
{
    [Header("Movement Settings")]
    public float forwardSpeed = 20f;
    public float reverseSpeed = 10f;
    public float turnSpeed = 100f;
    public float boostMultiplier = 1.1f;
    public float boostDuration = 2f;

    [Header("Drift Settings")]
    public float driftDrag = 0.5f;
    public float normalDrag = 2f;

    [Header("Bubble Settings")]
    public Bubble bubble;
    public float bubbleScaleFactor = 1.2f;

    [Header("Ground Check Settings")]
    public float groundCheckDistance = 0.5f;

    [Header("Audio Settings")]
    public AudioClip boostSound;
    public AudioClip idleSound;
    public AudioClip accelerationSound;

    private Rigidbody rb;
    private AudioSource boostAudioSource;
    private AudioSource engineAudioSource;

    private bool isBoosting = false;
    private bool isDrifting = false;
    private bool isGrounded = false;
    private bool isMoving = false;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
        rb.drag = normalDrag;

        // Boost audio and engine audio use separate sources, so starting or stopping the boost
        // never cuts off the engine loop.
        boostAudioSource = gameObject.AddComponent<AudioSource>();

        engineAudioSource = gameObject.AddComponent<AudioSource>();
        engineAudioSource.volume = 0.75f;
        PlayIdleSound();
    }

    private void FixedUpdate()
    {

        CheckGroundStatus();

        if (isGrounded)
        {
            HandleMovement();
            HandleBoost();
        }
        else
        {
            // Drag is left as it was at takeoff, so airborne handling depends on whether boost was
            // held when the kart left the ground.
            ApplyModifiedGravity();
        }

        HandleEngineSounds();
    }

    private void CheckGroundStatus()
    {

        // The ray starts at the transform's pivot, so groundCheckDistance has to reach from the
        // pivot to the ground under the kart.
        isGrounded = Physics.Raycast(transform.position, Vector3.down, groundCheckDistance);
    }

    private void HandleMovement()
    {
        float moveInput = Input.GetAxis("Vertical");
        float turnInput = Input.GetAxis("Horizontal");


        // A negative dot product means the kart is rolling backwards, so steering is mirrored to
        // feel like a reversing car.
        if (Vector3.Dot(transform.forward, rb.velocity) < 0)
        {
            turnInput = -turnInput;
        }

        float currentSpeed = isBoosting ? forwardSpeed * boostMultiplier : forwardSpeed;
        float targetSpeed = moveInput > 0 ? currentSpeed : reverseSpeed;

        // In reverse, moveInput is negative and reverseSpeed is used, so the force points
        // backwards. For example, moveInput -0.5 with reverseSpeed 10 gives -5 along forward. A
        // boosted forward value is 20 × 1.1 = 22.
        Vector3 movementForce = transform.forward * targetSpeed * moveInput;
        rb.AddForce(movementForce, ForceMode.Acceleration);


        if (rb.velocity.sqrMagnitude > 0.01f)
        {
            // Turning changes the transform directly rather than applying torque, and only happens
            // above a speed of 0.1 (squared speed 0.01), so a stopped kart cannot spin in place.
            transform.Rotate(0, turnInput * turnSpeed * Time.fixedDeltaTime, 0);
        }

        // This is only updated while grounded, so in the air the engine sound keeps whatever state
        // it had at takeoff.
        isMoving = rb.velocity.sqrMagnitude > 0.01f;
    }

    private void HandleBoost()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            StartBoost();
            // The same key that boosts also switches drag from normalDrag to driftDrag, 2 down to
            // 0.5 by default, so the kart slows less while Shift is held.
            rb.drag = driftDrag;
        }
        else
        {
            StopBoost();
            rb.drag = normalDrag;
        }
    }

    private void StartBoost()
    {
        if (!isBoosting)
        {
            isBoosting = true;
            // The isBoosting guard limits this extra push, and the bubble growth below, to the
            // first grounded step of each Shift press.
            rb.AddForce(transform.forward * forwardSpeed * boostMultiplier, ForceMode.Acceleration);

            if (bubble != null)
            {
                bubble.IncreaseSize(bubbleScaleFactor);
            }

            if (boostSound != null)
            {
                boostAudioSource.clip = boostSound;
                boostAudioSource.loop = true;
                boostAudioSource.Play();
            }
        }
    }

    private void StopBoost()
    {
        if (isBoosting)
        {
            isBoosting = false;

            // The clip check stops the source only when it is actually playing the boost sound.
            if (boostAudioSource.isPlaying && boostAudioSource.clip == boostSound)
            {
                boostAudioSource.Stop();
            }
        }
    }

    private void HandleEngineSounds()
    {
        if (isMoving)
        {
            PlayAccelerationSound();
        }
        else
        {
            PlayIdleSound();
        }
    }

    private void PlayIdleSound()
    {
        // Comparing clips means Play only runs when the clip changes, so calling this every step
        // does not restart the loop.
        if (engineAudioSource.clip != idleSound)
        {
            engineAudioSource.clip = idleSound;
            engineAudioSource.loop = true;
            engineAudioSource.Play();
        }
    }

    private void PlayAccelerationSound()
    {
        if (engineAudioSource.clip != accelerationSound)
        {
            engineAudioSource.clip = accelerationSound;
            engineAudioSource.loop = true;
            engineAudioSource.Play();
        }
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Space))
        {
            StartDrift();
        }
        else
        {
            StopDrift();
        }
    }

    private void StartDrift()
    {
        if (!isDrifting)
        {
            isDrifting = true;
        }
    }

    private void StopDrift()
    {
        if (isDrifting)
        {
            isDrifting = false;
        }
    }

    private void ApplyModifiedGravity()
    {
        // Adds three times gravity as an acceleration while airborne, to shorten time in the air.
        rb.AddForce(Physics.gravity * 3f, ForceMode.Acceleration);
    }
}
