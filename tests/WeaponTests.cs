/*
 * Drives a hosted game through scripted steps and checks weapon behavior in three places: the
 * screen text that Run returns, the sound lines that Printed captures, and live scene objects.
 * Each test calls Host first. Run then feeds it steps such as press, release, look, move and wait.
 * Tests with a second player read that player's Health through Target. The loadout starts on the
 * rifle and cycles through rifle, pistol and sniper.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class WeaponTests : GameTest
{
    private static Health Target => PlayerOf(1).GetComponent<Health>();

    /// <summary>
    /// Reads N from a "copy(Clone) xN" line in the screen text, so an absent object counts as 0.
    /// </summary>
    private static int Count(string screen, string copy)
    {
        var match = Regex.Match(screen, copy + @"\(Clone\) x(\d+)");
        return match.Success ? int.Parse(match.Groups[1].Value) : 0;
    }

    /// <summary>
    /// Boots and hosts on every call, so the hip and aimed measurements start from the same steps.
    /// The first Next selects the pistol, which fires once per press, so ten press-release pairs
    /// should leave ten decals; the result is the width of their x positions.
    /// </summary>
    private static float Spread(string aim)
    {
        World.Boot();
        Host();
        Run("press Next", aim, "wait 0.3");
        for (int shot = 0; shot < 10; shot++)
            Run("press Attack", "release Attack", "wait 0.2");
        var xs = Object.FindObjectsByType<Transform>().Where(t => t.gameObject.name == "BulletDecal(Clone)").Select(t => t.position.x).ToArray();
        Assert.Equal(10, xs.Length);
        return xs.Max() - xs.Min();
    }

    [Fact]
    public void NextAndPreviousWrapRoundTheLoadoutAndRebuildTheViewModel()
    {
        Host();
        // One Next from the starting rifle gives the pistol, and the third Next wraps back to the
        // rifle.
        Assert.Contains("WeaponName: Pistol", Run("press Next"));
        Assert.Contains("WeaponName: Sniper", Run("press Next"));
        Assert.Contains("WeaponName: Rifle", Run("press Next"));
        Assert.Contains("WeaponName: Sniper", Run("press Previous"));

        var parent = PlayerOf(0).GetComponent<WeaponManager>().ViewModelParent;
        // A single child shows the old model was replaced, not stacked.
        Assert.Equal(1, parent.childCount);
        Assert.Equal("SniperModel(Clone)", parent.GetChild(0).gameObject.name);

        Run("press Aim");
        // Aiming deactivates the model rather than destroying it.
        Assert.False(parent.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void FullAutoFiresAtItsRateWithSoundAndReloadsByHand()
    {
        Host();
        string sounds = Printed(() => Run("press Attack", "wait 0.5", "release Attack"));

        // Holding for 0.5 s fires five shots, one each 0.1 s: 30 - 5 = 25, and the reserve is
        // still 90.
        Assert.Contains("Ammo: 25 / 90", Run("wait 0.1"));
        Assert.Equal(5, Regex.Matches(sounds, "Sound: RifleShot at 0.3 from LocalAudio").Count);
        // The reload finishes between 1.4 and 1.6 s after the press and refills only the 5 spent
        // rounds, so the reserve drops from 90 to 85.
        Assert.Contains("Ammo: 25 / 90", Run("press Reload", "wait 1.4"));
        Assert.Contains("Ammo: 30 / 85", Run("wait 0.2"));
    }

    [Fact]
    public void SemiAutoFiresOncePerPressAndItsReserveNeverEnds()
    {
        Host();
        Run("press Next");
        // The pistol holds 12 and fires once even when held for 0.5 s. The ~ marks a reserve that
        // does not drop.
        Assert.Contains("Ammo: 11 / ~", Run("press Attack", "wait 0.5"));
        Assert.Contains("Ammo: 10 / ~", Run("release Attack", "press Attack"));
        Assert.Contains("Ammo: 12 / ~", Run("release Attack", "press Reload", "wait 1.6"));
    }

    [Fact]
    public void TheLastRoundReloadsByItself()
    {
        Host();
        // Thirty rounds at 0.1 s each empty the magazine within 3.1 s. A reload follows without a
        // press and moves 30 from the reserve of 90.
        Assert.Contains("Ammo: 0 / 90", Run("press Attack", "wait 3.1", "release Attack"));
        Assert.Contains("Ammo: 30 / 60", Run("wait 1.6"));
    }

    [Fact]
    public void AimingTightensTheSpread()
    {
        // At 120 m, 3 degrees of hip spread reach about 6 m to a side and 0.5 aimed about 1 m.
        Assert.True(Spread("release Aim") > 4f);
        Assert.True(Spread("press Aim") < 2.1f);
    }

    [Fact]
    public void HitsDamageOnTheServerWithHeadshotsMultiplied()
    {
        Host(secondPlayer: true);
        string sounds = Printed(() => Run("press Aim", "wait 0.3", "press Attack", "release Attack"));

        // An aimed headshot takes 40 of 100 health, and after look 0 -20 a body hit takes 20, so
        // the headshot doubles it.
        Assert.Equal(60, Target.CurrentHealth.Value);
        Assert.Contains("Sound: Headshot", sounds);
        // The hitmarker shows 0.1 s after the hit and is gone by 0.3 s.
        Assert.Contains("[Hitmarker]", Run("wait 0.1"));
        Assert.DoesNotContain("[Hitmarker]", Run("wait 0.2"));

        sounds = Printed(() => Run("look 0 -20", "wait 0.2", "press Attack", "release Attack"));
        Assert.Equal(40, Target.CurrentHealth.Value);
        Assert.Contains("Sound: Hit ", sounds);
    }

    [Fact]
    public void AKillRespawnsTheVictimAndLeavesADeadBodyForFifteenSeconds()
    {
        Host(secondPlayer: true);
        Run("press Aim", "wait 0.3");
        string screen = null;
        for (int shot = 0; shot < 3; shot++)
            screen = Run("press Attack", "release Attack", "wait 0.2");

        // Three 40-point headshots exceed 100, so the third kills and the victim is back at full
        // health at (0, 0, 20).
        Assert.Equal(100, Target.CurrentHealth.Value);
        Assert.Equal(new Vector3(0f, 0f, 20f), PlayerOf(1).transform.position);
        Assert.Contains("Label: Player 0 → Player 1", screen);
        Assert.Contains("EliminationPopup: ELIMINATED PLAYER 1 (HEADSHOT)", screen);
        Assert.Equal(1, Count(screen, "DeadBody"));
        Assert.True(Find<Rigidbody>().linearVelocity.y > 1f);
        // The body is still present at 14.5 s and gone by 15 s.
        Assert.Equal(1, Count(Run("wait 14.5"), "DeadBody"));
        Assert.Equal(0, Count(Run("wait 0.5"), "DeadBody"));
    }

    [Fact]
    public void RespawnsTakeTheSpawnPointsInTurnAndResetTheWeapon()
    {
        Host(secondPlayer: true);
        var kill = new DamageInfo { Damage = 100, AttackerClientId = 1 };

        Target.TakeDamage(kill);
        Assert.Equal(new Vector3(0f, 0f, 20f), PlayerOf(1).transform.position);
        Target.TakeDamage(kill);
        // Each 100-point hit kills, and successive respawns use (0, 0, 20), then (0, 0, 0).
        Assert.Equal(new Vector3(0f, 0f, 0f), PlayerOf(1).transform.position);

        Run("press Aim", "press Attack", "release Attack", "press Reload", "wait 0.1");
        // Player 0 dies 0.1 s into a reload. The reload would have finished 1.5 s later, yet the
        // count stays 29 / 90.
        PlayerOf(0).GetComponent<Health>().TakeDamage(kill);
        Assert.Contains("Ammo: 29 / 90", Run("release Aim", "wait 1.5"));
    }

    [Fact]
    public void EnvironmentHitsLeaveDecalsAndTheOldestGoPastTheCap()
    {
        Host();
        Assert.Equal(1, Count(Run("press Attack"), "BulletDecal"));
        var first = Object.FindObjectsByType<Transform>().First(t => t.gameObject.name == "BulletDecal(Clone)").gameObject;

        // Holding Attack for 7.5 s fires a magazine, waits out the automatic reload and fires
        // again, which is well over 50 rounds.
        string screen = Run("wait 3", "wait 2", "wait 2.5");

        Assert.Equal(50, Count(screen, "BulletDecal"));
        // Unity's == reports the destroyed first decal as null.
        Assert.True(first == null);
    }

    [Fact]
    public void ViewModelBobsKicksAndReturnsAndStaysStillWhileAiming()
    {
        Host();
        Assert.DoesNotContain("View model: (0.00, 0.00, 0.00)", Run("move 0 1", "wait 0.5"));
        // Aiming returns the offset to zero within 1 s; the -? accepts a negative zero.
        Assert.Matches(@"View model: \(-?0\.00, -?0\.00, -?0\.00\)", Run("press Aim", "wait 1"));

        // A shot kicks the model back along z by 0.01 to 0.09.
        Assert.Matches(@"View model: \(-?0\.00, -?0\.00, -0\.0[1-9]\)", Run("move 0 0", "release Aim", "wait 1", "press Attack", "release Attack"));
        Assert.Matches(@"View model: \(-?0\.00, -?0\.00, -?0\.00\)", Run("wait 1"));
    }
}
