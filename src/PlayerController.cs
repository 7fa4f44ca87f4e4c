/*
 * Moves the owning player's CharacterController with ground friction and acceleration, limited air
 * steering, jump buffering and a bunny-hop chain that raises speed on jumps made soon after
 * landing. Each frame Update reads input, records jump presses and handles a landing frame. It
 * then expires a stale chain and applies ground or air motion, an optional jump, gravity and the
 * move, then corrects velocity from collision flags. The velocity field carries motion between
 * frames, and wasGrounded lets the next frame detect a landing.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(CharacterController))]
public class PlayerController : NetworkBehaviour
{
    [Header("Movement")]
    [Tooltip("Top horizontal speed on the ground when input is fully held.")]
    [SerializeField] private float groundMoveSpeed = 10f;
    [Tooltip("Initial vertical velocity applied on jump.")]
    [SerializeField] private float jumpForce = 8f;
    [Tooltip("Constant downward acceleration in air. More negative = faster fall.")]
    [SerializeField] private float gravity = -20f;

    [Header("Ground Physics")]
    [Tooltip("How quickly the player ramps to target speed on the ground. Higher = snappier. ~10 reaches groundMoveSpeed in roughly 0.1s.")]
    [SerializeField] private float groundAcceleration = 10f;
    [Tooltip("Per-second friction coefficient applied each ground frame (skipped on the jump frame). Higher = stops faster.")]
    [SerializeField] private float groundFriction = 6f;
    [Tooltip("Friction floor: at very low speeds friction is computed as if speed were at least this. Prevents jitter near zero.")]
    [SerializeField] private float frictionStopSpeed = 2f;

    [Header("Air Control")]
    [Tooltip("Max rate (degrees/second) at which horizontal velocity rotates toward look direction in mid-air. Lower = more committed mid-jump direction.")]
    [SerializeField] private float airTurnRate = 180f;
    [Tooltip("Per-second speed bleed when input direction differs from velocity in mid-air. Higher = snap-turning loses speed faster.")]
    [SerializeField] private float airSpeedDecay = 4f;
    [Tooltip("Angle (degrees) below which no air-speed bleed is applied. Soft turns under this angle keep all momentum.")]
    [SerializeField] private float snapTurnAngleThreshold = 30f;

    [Header("Bunny Hop")]
    [Tooltip("Hard cap on chained-bhop speed.")]
    [SerializeField] private float maxBhopSpeed = 18f;
    [Tooltip("Speed added per successful chained jump.")]
    [SerializeField] private float bhopSpeedGain = 1.5f;
    [Tooltip("Time after landing in which a jump must be issued to extend the bhop chain.")]
    [SerializeField] private float bhopChainWindow = 0.15f;

    [Header("Input Buffering")]
    [Tooltip("Window in which a jump press is remembered before landing — lets you press jump slightly early and still bhop.")]
    [SerializeField] private float jumpBuffer = 0.1f;

    [Header("Landing")]
    [Tooltip("Min dot product between mid-air velocity and input direction to keep momentum on landing. Below this, horizontal velocity resets so accel ramps from zero.")]
    [SerializeField, Range(0f, 1f)] private float landingAlignmentThreshold = 0.7f;

    public bool IsMoving => controller.isGrounded && inputHandler.MoveInput.sqrMagnitude > 0.01f;
    public float MoveInputMagnitude => inputHandler.MoveInput.magnitude;
    public Vector3 Velocity => controller != null ? controller.velocity : Vector3.zero;
    public bool IsGrounded => controller != null && controller.isGrounded;

    private CharacterController controller;
    private PlayerInputHandler inputHandler;
    private Vector3 velocity;
    private float currentBhopSpeed;
    private bool wasGrounded;
    /// <summary>
    /// Starting at -999 makes every time difference exceed every window, so neither the chain nor
    /// the jump buffer counts before the first landing or press.
    /// </summary>
    private float lastLandTime = -999f;
    private float lastJumpPressTime = -999f;
    private bool bhopChainActive;

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        inputHandler = GetComponent<PlayerInputHandler>();
        currentBhopSpeed = groundMoveSpeed;
    }

    public override void OnNetworkSpawn()
    {
        controller.enabled = false;
        controller.enabled = true;

        if (!IsOwner)
        {
            enabled = false;
            return;
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        FrameInput frame = ReadInput();
        bool grounded = controller.isGrounded;

        BufferJump();

        // A press up to jumpBuffer seconds before a grounded frame still jumps; with the default
        // 0.1 s, pressing 0.08 s before touchdown hops on landing.
        bool willJump = grounded && (Time.time - lastJumpPressTime) <= jumpBuffer;

        // Landing runs before chain expiry, so lastLandTime is fresh when the window is checked on
        // the same frame.
        if (grounded && !wasGrounded)
            HandleLanding(frame, willJump);

        ExpireBhopChainIfNeeded(grounded);

        if (grounded)
            ApplyGroundMotion(frame, willJump, dt);
        else
            ApplyAirMotion(frame, dt);

        if (willJump)
            ApplyJump(frame);

        // Gravity is added every frame, grounded or not; ApplyGroundMotion resets negative
        // vertical speed to -2 on the next grounded frame, so it never builds up on the floor.
        velocity.y += gravity * dt;
        controller.Move(velocity * dt);

        ResolveCollisions();
        wasGrounded = grounded;
    }

    private FrameInput ReadInput()
    {
        Vector2 raw = inputHandler.MoveInput;
        float magnitude = Mathf.Min(raw.magnitude, 1f);
        Vector3 wishDir = transform.right * raw.x + transform.forward * raw.y;
        wishDir.y = 0f;
        if (wishDir.sqrMagnitude > 0.0001f) wishDir.Normalize();

        return new FrameInput
        {
            wishDir = wishDir,
            magnitude = magnitude,
            hasInput = magnitude > 0.01f
        };
    }

    private void BufferJump()
    {
        if (inputHandler.JumpPressed)
            lastJumpPressTime = Time.time;
    }

    private void HandleLanding(FrameInput frame, bool willJump)
    {
        lastLandTime = Time.time;

        if (willJump)
            return;

        if (!frame.hasInput)
        {
            ZeroHorizontalVelocity();
            return;
        }

        Vector3 horizVel = HorizontalVelocity();
        float horizSpeed = horizVel.magnitude;

        if (horizSpeed < 0.01f)
            return;

        // This is the cosine of the angle between travel and input; the default 0.7 is about 45
        // degrees, so landing while steering further off than that drops horizontal speed to zero.
        float alignment = Vector3.Dot(horizVel / horizSpeed, frame.wishDir);

        if (alignment < landingAlignmentThreshold)
        {
            ZeroHorizontalVelocity();
            return;
        }

        // Landing without jumping caps carried speed; for example, landing at 14 along the input
        // leaves 10 at the default groundMoveSpeed.
        if (horizSpeed > groundMoveSpeed)
            ClampHorizontalSpeed(groundMoveSpeed);
    }

    private void ExpireBhopChainIfNeeded(bool grounded)
    {
        // Checked only on the ground, so time in the air never ends a chain; standing longer than
        // bhopChainWindow after landing resets speed to groundMoveSpeed.
        if (grounded && bhopChainActive && (Time.time - lastLandTime) > bhopChainWindow)
        {
            currentBhopSpeed = groundMoveSpeed;
            bhopChainActive = false;
        }
    }

    private void ApplyGroundMotion(FrameInput frame, bool willJump, float dt)
    {
        // On the jump frame friction and acceleration are skipped, so landing speed is not bled
        // before the hop.
        if (!willJump)
        {
            ApplyFriction(ref velocity, groundFriction, frictionStopSpeed, dt);
            Accelerate(ref velocity, frame.wishDir, currentBhopSpeed * frame.magnitude, groundAcceleration, dt);
        }

        if (velocity.y < 0f)
            velocity.y = -2f;
    }

    private void ApplyAirMotion(FrameInput frame, float dt)
    {
        if (!frame.hasInput)
            return;

        Vector3 horizVel = HorizontalVelocity();
        float horizSpeed = horizVel.magnitude;

        if (horizSpeed < 0.01f)
            return;

        Vector3 horizDir = horizVel / horizSpeed;
        float angleError = Vector3.Angle(horizDir, frame.wishDir);
        // Direction turns at most airTurnRate*dt toward the input, about 2.9 degrees per frame at
        // 180 and dt 0.016; the rotation itself keeps unit length.
        Vector3 newDir = Vector3.RotateTowards(horizDir, frame.wishDir, airTurnRate * Mathf.Deg2Rad * dt, 0f);

        // Bleed grows with how far past the threshold the input points: with defaults, 30 degrees
        // gives 0, 105 gives 0.5 and 180 gives 1, so a full reversal loses about 6.4% per frame at
        // dt 0.016.
        float turnAmount = Mathf.Clamp01((angleError - snapTurnAngleThreshold) / (180f - snapTurnAngleThreshold));
        float newSpeed = horizSpeed * Mathf.Max(0f, 1f - airSpeedDecay * dt * turnAmount);

        velocity.x = newDir.x * newSpeed;
        velocity.z = newDir.z * newSpeed;
    }

    private void ApplyJump(FrameInput frame)
    {
        // Speed grows only when a previous jump started the chain and this one follows landing
        // within the window: from 10, chained hops give 11.5, 13, 14.5, up to 18.
        if (bhopChainActive && (Time.time - lastLandTime) <= bhopChainWindow)
            currentBhopSpeed = Mathf.Min(currentBhopSpeed + bhopSpeedGain, maxBhopSpeed);

        bhopChainActive = true;
        velocity.y = jumpForce;

        // Snap horizontal velocity to a chained-bhop speed only when the player is actively
        // steering.
        if (frame.hasInput)
        {
            velocity.x = frame.wishDir.x * currentBhopSpeed;
            velocity.z = frame.wishDir.z * currentBhopSpeed;
        }

        // Clearing the press time stops the same buffered press from firing again on a grounded
        // frame before liftoff.
        lastJumpPressTime = -999f;
    }

    private void ResolveCollisions()
    {
        // After hitting a wall, the controller's actual horizontal velocity replaces the intended
        // one, so speed pushed into the wall is not kept.
        if ((controller.collisionFlags & CollisionFlags.Sides) != 0)
        {
            velocity.x = controller.velocity.x;
            velocity.z = controller.velocity.z;
        }

        if ((controller.collisionFlags & CollisionFlags.Above) != 0 && velocity.y > 0f)
            velocity.y = 0f;
    }

    private Vector3 HorizontalVelocity()
    {
        return new Vector3(velocity.x, 0f, velocity.z);
    }

    private void ZeroHorizontalVelocity()
    {
        velocity.x = 0f;
        velocity.z = 0f;
    }

    private void ClampHorizontalSpeed(float maxSpeed)
    {
        float sqrMax = maxSpeed * maxSpeed;
        float sqrCur = velocity.x * velocity.x + velocity.z * velocity.z;
        if (sqrCur <= sqrMax)
            return;

        float scale = maxSpeed / Mathf.Sqrt(sqrCur);
        velocity.x *= scale;
        velocity.z *= scale;
    }

    private static void ApplyFriction(ref Vector3 v, float friction, float stopSpeed, float dt)
    {
        float speed = Mathf.Sqrt(v.x * v.x + v.z * v.z);
        if (speed < 0.01f)
        {
            v.x = 0f;
            v.z = 0f;
            return;
        }

        // Below stopSpeed friction acts as if speed were stopSpeed: at speed 1, friction 6 and dt
        // 0.016 the loss is 2*6*0.016, about 0.19 rather than 0.096.
        float control = Mathf.Max(speed, stopSpeed);
        float newSpeed = Mathf.Max(speed - control * friction * dt, 0f);
        float scale = newSpeed / speed;
        v.x *= scale;
        v.z *= scale;
    }

    private static void Accelerate(ref Vector3 v, Vector3 wishDir, float wishSpeed, float accel, float dt)
    {
        if (wishSpeed <= 0f)
            return;

        float currentSpeed = v.x * wishDir.x + v.z * wishDir.z;
        float addSpeed = wishSpeed - currentSpeed;
        if (addSpeed <= 0f)
            return;

        // The step is capped at what is missing: with accel 10, wishSpeed 10 and dt 0.016 it adds
        // 1.6 per frame, about 0.1 s from rest ignoring friction.
        float accelSpeed = Mathf.Min(accel * dt * wishSpeed, addSpeed);
        v.x += accelSpeed * wishDir.x;
        v.z += accelSpeed * wishDir.z;
    }

    private struct FrameInput
    {
        public Vector3 wishDir;
        public float magnitude;
        public bool hasInput;
    }
}
