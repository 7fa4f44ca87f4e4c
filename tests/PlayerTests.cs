/*
 * Tests of player spawning, ownership setup, movement, jumping and mouse look. They drive the
 * local host's player with move, look, press and wait commands, stepping single frames where
 * timing matters. Results are read from PlayerController.Velocity, transforms and the printed
 * camera line. The numbers asserted here (ground speed 10, hop gain, speed cap, look sensitivity,
 * field of view) are the values the movement code has to keep.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    private static PlayerController Controller => PlayerOf(0).GetComponent<PlayerController>();

    /// <summary>
    /// Finds the head collider tagged Head whose nearest Health parent is the given player, so two
    /// players' heads are never confused.
    /// </summary>
    private static GameObject Head(GameObject player) => Object.FindObjectsByType<BoxCollider>()
        .Single(c => c.CompareTag("Head") && c.GetComponentInParent<Health>().gameObject == player).gameObject;

    private static float HorizontalSpeed => new Vector3(Controller.Velocity.x, 0f, Controller.Velocity.z).magnitude;

    /// <summary>
    /// Stops at 600 frames, so a condition that never becomes true ends the wait instead of hanging
    /// the test.
    /// </summary>
    private static void FramesUntil(System.Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
            Frames(1);
    }

    /// <summary>
    /// Jumps, and presses Jump again just before landing so the buffered press chains a hop.
    /// </summary>
    private static void Hop()
    {
        Run("press Jump", "release Jump");
        // The player is falling and within 0.3 of the ground, which is close enough to landing for
        // the buffered press to count.
        FramesUntil(() => Controller.Velocity.y < 0f && PlayerOf(0).transform.position.y < 0.3f);
        Run("press Jump");
    }

    [Fact]
    public void PlayersSpawnForEveryClientAtSpawnPointsInTurn()
    {
        Host(secondPlayer: true);
        JoinRelay();

        // Clients take spawn points in id order: host 0 at z 0, then 10 and 20 for the two
        // joiners.
        Assert.Equal(new Vector3(0f, 0f, 0f), PlayerOf(0).transform.position);
        Assert.Equal(new Vector3(0f, 0f, 10f), PlayerOf(1).transform.position);
        Assert.Equal(new Vector3(0f, 0f, 20f), PlayerOf(2).transform.position);
    }

    [Fact]
    public void WithoutSpawnPointsPlayersSpawnAtRandomNearTheMiddle()
    {
        Host();
        // Empties the private spawnPoints array through reflection, so the next joiner has to use
        // the fallback position.
        typeof(PlayerSpawner).GetField("spawnPoints", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Find<PlayerSpawner>(), new Transform[0]);

        JoinRelay();

        Vector3 position = PlayerOf(1).transform.position;
        Assert.Equal(1f, position.y);
        Assert.InRange(position.x, -5f, 5f);
        Assert.InRange(position.z, -5f, 5f);
    }

    [Fact]
    public void OnlyTheOwnerGetsCameraInputAndHiddenModel()
    {
        string screen = Host(secondPlayer: true);
        var mine = PlayerOf(0);
        var theirs = PlayerOf(1);
        int hidden = LayerMask.NameToLayer("Hidden");

        Assert.True(mine.GetComponentInChildren<Camera>().enabled);
        Assert.False(theirs.GetComponentInChildren<Camera>().enabled);
        Assert.True(mine.GetComponent<PlayerInputHandler>().enabled);
        Assert.False(theirs.GetComponent<WeaponController>().enabled);
        Assert.Equal(hidden, Head(mine).layer);
        Assert.Equal(LayerMask.NameToLayer("Player"), Head(theirs).layer);
        // The owner's camera must not render the Hidden layer. For example, if Hidden were layer
        // 8, bit 256 of the culling mask would have to be clear.
        Assert.Equal(0, mine.GetComponentInChildren<Camera>().cullingMask & (1 << hidden));
        Assert.Contains("Health: 100\n", screen);
    }

    [Fact]
    public void MovingAcceleratesToGroundSpeedAndJumpingLifts()
    {
        Host();
        Run("move 0 1", "wait 0.5");
        // Half a second of full forward input is enough to reach ground speed 10 along z.
        Assert.Equal(10f, Controller.Velocity.z, 2);

        string screen = Run("move 0 0", "press Jump", "wait 0.2");
        // The regex requires a camera height from 2.00 to 2.99 after 0.2 seconds of jump.
        Assert.Matches(@"Camera: \([-0-9.]+, 2\.\d\d,", screen);
    }

    [Fact]
    public void BunnyHopsGainSpeedUpToTheCapAndTheChainExpiresOnTheGround()
    {
        Host();
        Run("move 0 1", "wait 0.5");

        Hop();
        // The first hop only keeps ground speed 10, and the second adds 1.5 to reach 11.5. At that
        // rate, five more hops would pass 18, so the expected 18 shows the cap.
        Assert.Equal(10f, HorizontalSpeed, 1);
        Hop();
        Assert.Equal(11.5f, HorizontalSpeed, 1);
        for (int i = 0; i < 5; i++)
            Hop();
        Assert.Equal(18f, HorizontalSpeed, 1);

        // The last buffered press hops once more; then it stays on the ground past the window.
        FramesUntil(() => Controller.IsGrounded);
        // Steps off the landing frame so the buffered press can lift the player again before
        // waiting for the next landing.
        Frames(1);
        FramesUntil(() => Controller.IsGrounded);
        // Waiting 0.3 seconds on the ground lets the chain lapse, so this jump starts again from
        // ground speed 10.
        Run("release Jump", "wait 0.3", "press Jump");
        Assert.Equal(10f, HorizontalSpeed, 1);
    }

    [Fact]
    public void AJumpPressedLongBeforeLandingIsNotBuffered()
    {
        Host();
        // The second press comes 0.3 seconds after takeoff, while still airborne, which is too
        // early to be buffered. After landing plus two frames the player must still be grounded.
        Run("press Jump", "release Jump", "wait 0.3", "press Jump", "release Jump");

        FramesUntil(() => Controller.IsGrounded);
        Frames(2);

        Assert.True(Controller.IsGrounded);
    }

    [Fact]
    public void LandingAgainstTheInputDropsMomentumAndAlongItKeepsIt()
    {
        Host();
        Run("move 0 1", "wait 0.5", "press Jump", "release Jump", "wait 0.1");
        FramesUntil(() => Controller.IsGrounded);
        Run("move 1 0");
        // Turning fully sideways on landing leaves almost no forward speed, within ±0.01.
        Assert.InRange(Controller.Velocity.z, -0.01f, 0.01f);

        Run("move 0 1", "wait 0.5", "press Jump", "release Jump", "wait 0.1");
        FramesUntil(() => Controller.IsGrounded);
        Run("move 0.3 1");
        // A mostly forward input of (0.3, 1) on landing keeps over 9 of the 10 forward speed.
        Assert.True(Controller.Velocity.z > 9f);
    }

    [Fact]
    public void AirTurningIsCappedAndSnapTurnsBleedSpeed()
    {
        Host();
        Run("move 0 1", "wait 0.5", "press Jump", "release Jump", "move 0.3 1", "wait 0.1");
        // A slight air turn adds sideways speed without raising the total above 10.
        Assert.Equal(10f, HorizontalSpeed, 1);
        Assert.True(Controller.Velocity.x > 0.5f);

        Run("move 0 -1", "wait 0.1");
        // Reversing input in the air bleeds speed below 8 without flipping the forward direction
        // within 0.1 seconds.
        Assert.True(HorizontalSpeed < 8f);
        Assert.True(Controller.Velocity.z > 0f);
    }

    [Fact]
    public void FrictionStopsTheLastMetresPerSecondWithinAFewFrames()
    {
        Host();
        Run("move 0 1", "wait 0.5", "move 0 0", "wait 0.5");

        // Friction must bring forward speed to exactly 0, not just near it.
        Assert.Equal(0f, Controller.Velocity.z);
    }

    [Fact]
    public void WallsAndCeilingsStopThePlayer()
    {
        Host();
        Run("move 1 0", "wait 1.5");
        // Walking along +x is stopped by a wall at x 9.6, with the x velocity zeroed.
        Assert.Equal(9.6f, PlayerOf(0).transform.position.x, 3);
        Assert.Equal(0f, Controller.Velocity.x, 3);

        // At x 6 a ceiling caps the jump, so the highest point reached over 60 frames is exactly
        // 0.7.
        PlayerOf(0).transform.position = new Vector3(6f, 0f, 0f);
        Run("move 0 0", "press Jump");
        float highest = 0f;
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            highest = Mathf.Max(highest, PlayerOf(0).transform.position.y);
        }
        Assert.Equal(0.7f, highest, 3);
    }

    [Fact]
    public void MouseLookTurnsClampsPitchAndAimingZoomsWithLowerSensitivity()
    {
        Host();
        // 300 units of look give 45 degrees of yaw, so the sensitivity is 0.15 degrees per unit.
        // 2000 and −4000 units clamp pitch to +90 and −90.
        Assert.Contains("yaw 45.0 pitch 0.0", Run("look 300 0"));
        Assert.Contains("pitch 90.0", Run("look 0 2000"));
        Assert.Contains("pitch -90.0", Run("look 0 -4000"));

        // From −90, 600 units at 0.15 bring pitch back to 0. While aiming, 100 units add only 7.5
        // degrees, half the normal rate, and the field of view narrows from 60 to 50.
        string screen = Run("look 0 600", "press Aim", "wait 1", "look 100 0");
        Assert.Contains("yaw 52.5 pitch 0.0 fov 50.0", screen);
        Assert.Contains("fov 60.0", Run("release Aim", "wait 1"));
    }
}
