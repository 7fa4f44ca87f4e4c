/*
 * Tests of the in-game HUD. Each test hosts a game, optionally with a second client on the relay,
 * and then deals damage directly through Health.TakeDamage. It then reads either the printed
 * screen or the post-processing Volume's weight. Kills and damage go through the same component
 * the game uses, so no shooting is needed to fill the kill feed or trigger the flash.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class HudTests : GameTest
{
    /// <summary>
    /// Client 0 is always the host here, so this is the local player's Health.
    /// </summary>
    private static Health Mine => PlayerOf(0).GetComponent<Health>();

    /// <summary>
    /// Hits the local player once, then samples the Volume weight over 30 frames and keeps the
    /// highest value. Before returning, it requires the weight to be back at 0, so the flash must
    /// also have fully faded within those 30 frames.
    /// </summary>
    private static float FlashPeak(int damage)
    {
        Mine.TakeDamage(new DamageInfo { Damage = damage, AttackerClientId = 1 });
        float peak = 0f;
        for (int i = 0; i < 30; i++)
        {
            Frames(1);
            peak = Mathf.Max(peak, Find<Volume>().weight);
        }
        Assert.Equal(0f, Find<Volume>().weight);
        return peak;
    }

    [Fact]
    public void ShowsHealthAmmoWeaponAndTheScopeOverlayInsteadOfTheCrosshairWhileAiming()
    {
        string screen = Host();
        // A freshly hosted player starts with a full rifle magazine and the crosshair showing.
        Assert.Contains("Ammo: 30 / 90\nWeaponName: Rifle\nHealth: 100\n[Crosshair]", screen);

        // Aiming the starting weapon hides the crosshair but shows no scope overlay; only the
        // weapon reached with Previous brings the overlay up.
        screen = Run("press Aim");
        Assert.DoesNotContain("[Crosshair]", screen);
        Assert.DoesNotContain("[ScopeOverlay]", screen);

        screen = Run("release Aim", "press Previous", "press Aim");
        Assert.Contains("[ScopeOverlay]", screen);
        Assert.Contains("[Crosshair]", Run("release Aim"));
    }

    [Fact]
    public void KillFeedKeepsFiveEntriesThatFadeAway()
    {
        Host(secondPlayer: true);
        // Player 1 is killed six times by player 0, one more than the feed is expected to keep.
        for (int kill = 0; kill < 6; kill++)
            PlayerOf(1).GetComponent<Health>().TakeDamage(new DamageInfo { Damage = 100, AttackerClientId = 0 });

        string screen = Run("wait 0.1");
        Assert.Equal(5, Regex.Matches(screen, "Label: Player 0 → Player 1\n").Count);
        Assert.Contains("EliminationPopup: ELIMINATED PLAYER 1\n", screen);

        // After 0.1 + 3.5 seconds the feed has begun to fade, and by 4.2 seconds in total every
        // entry is gone.
        Run("wait 3.5");
        Assert.True(Find<CanvasGroup>().alpha < 1f);
        Assert.DoesNotContain("Label:", Run("wait 0.6"));
    }

    [Fact]
    public void OwnDeathShowsInTheFeedWithoutTheEliminationPopup()
    {
        Host(secondPlayer: true);
        Mine.TakeDamage(new DamageInfo { Damage = 100, AttackerClientId = 1 });
        // A self-kill (attacker 0 killing player 0) is still listed in the feed.
        Mine.TakeDamage(new DamageInfo { Damage = 100, AttackerClientId = 0 });

        string screen = Run("wait 0.1");
        Assert.Contains("Label: Player 1 → Player 0\nLabel: Player 0 → Player 0\n", screen);
        Assert.DoesNotContain("EliminationPopup", screen);
    }

    [Fact]
    public void DamageFlashPeaksWithTheDamageAndFadesOut()
    {
        Host();
        // 10 damage peaks at a weight of 0.4, while 50 damage reaches the full weight of 1.
        Assert.Equal(0.4f, FlashPeak(10), 2);
        Assert.Equal(1f, FlashPeak(50), 2);
    }
}
