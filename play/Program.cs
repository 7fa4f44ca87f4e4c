/*
 * Reads commands from standard input, carries each out against the live scene and prints a text
 * snapshot of what a player would see. World.Boot must come first, as it loads the main menu. Run
 * finds its target by GameObject name on active objects, acts on it and advances one frame so the
 * snapshot shows the result; a failed lookup returns one line and runs no frame.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the engine's part. Typed lines become clicks, keys and mouse moves, frames run,
/// and the screen is printed after each command.
/// </summary>
public static class Program
{
    /// <summary>
    /// Only these names are accepted by press and release; "press Jump" sends OnJump with 1, and
    /// "release Jump" sends it with 0.
    /// </summary>
    private static readonly string[] Actions = { "Jump", "Attack", "Aim", "Reload", "Next", "Previous" };

    public static void Main()
    {
        World.Boot();
        Console.WriteLine(Screen());

        string line;
        // Stops at end of input or at quit; blank lines and lines starting with # run no frame.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line == "quit")
                break;
            Console.WriteLine("> " + line);
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>
    /// Carries out one command and returns the screen, or one line saying what was wrong.
    /// </summary>
    public static string Run(string line)
    {
        // At most three words, so the text after the field name keeps its spaces: "type JoinCode
        // AB CD" gives words[2] = "AB CD".
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string verb = words[0];
        float x = 0f, y = 0f;
        // True only when exactly two numbers follow in the invariant culture, so "move 0,5 1" is
        // an unknown command.
        bool numbers = words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y);

        if (verb == "click" && words.Length == 2)
        {
            var button = Named<Button>(words[1]);
            if (button == null)
                return $"No button {words[1]} on screen";
            if (!button.interactable)
                return $"{words[1]} is locked";
            button.onClick.Invoke();
        }
        else if (verb == "type" && words.Length >= 2)
        {
            var field = Named<TMP_InputField>(words[1]);
            if (field == null)
                return $"No text field {words[1]} on screen";
            field.text = words.Length == 3 ? words[2] : "";
        }
        else if ((verb == "move" || verb == "look") && numbers)
        {
            var player = LocalPlayer();
            if (player == null)
                return "No player to control";
            // The verb becomes the message name, so "look 5 0" sends OnLook with (5, 0).
            player.SendMessage("On" + char.ToUpper(verb[0]) + verb.Substring(1), new InputValue(new Vector2(x, y)));
            if (verb == "look")
            {
                // One frame of mouse movement, then the mouse is still again.
                World.Frame();
                // So the look lasts one frame, and the closing frame runs with the mouse still.
                player.SendMessage("OnLook", new InputValue(Vector2.zero));
            }
        }
        else if ((verb == "press" || verb == "release") && words.Length == 2 && Actions.Contains(words[1]))
        {
            var player = LocalPlayer();
            if (player == null)
                return "No player to control";
            player.SendMessage("On" + words[1], new InputValue(verb == "press" ? 1f : 0f));
        }
        else if (verb == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        {
            // Runs one frame fewer than seconds times 60 because the closing frame follows: "wait
            // 1" gives 59 here plus 1, which is 60 frames of 1/60 s.
            for (int i = 1; i < Mathf.RoundToInt(seconds * 60f); i++)
                World.Frame();
        }
        else
        {
            return $"Unknown command: {line}";
        }

        World.Frame();
        return Screen();
    }

    /// <summary>
    /// When several objects share the name, the first one found wins.
    /// </summary>
    private static T Named<T>(string name) where T : Component => Object.FindObjectsByType<T>().FirstOrDefault(c => c.gameObject.name == name);

    /// <summary>
    /// The player whose PlayerInput is enabled; World builds every player with it disabled, so
    /// until one is enabled this gives null.
    /// </summary>
    private static GameObject LocalPlayer() => Object.FindObjectsByType<PlayerInput>().FirstOrDefault(p => p.enabled)?.gameObject;

    /// <summary>
    /// What a player would see: texts, images, the flash, the camera, the view model, the world's
    /// spawned copies, the other players and the clipboard.
    /// </summary>
    public static string Screen()
    {
        var screen = new StringBuilder($"Scene: {SceneManager.GetActiveScene().name}\n");
        // Empty or fully transparent texts are skipped, and line breaks become " / ".
        foreach (var text in Object.FindObjectsByType<TMP_Text>().Where(t => t.text != "" && t.color.a > 0f))
            screen.Append($"{text.gameObject.name}: {text.text.TrimEnd().Replace("\n", " / ")}\n");
        foreach (var image in Object.FindObjectsByType<Image>())
            screen.Append($"[{image.gameObject.name}]\n");
        foreach (var volume in Object.FindObjectsByType<Volume>().Where(v => v.weight > 0f))
            screen.Append($"Damage flash: {volume.weight:0.00}\n");

        var camera = Object.FindObjectsByType<Camera>().FirstOrDefault(c => c.enabled);
        if (camera != null)
        {
            Vector3 forward = camera.transform.forward;
            // Yaw comes from forward's x and z, so (0, 0, 1) gives 0 and (1, 0, 0) gives 90; pitch
            // is the arcsine of y, clamped so rounding past ±1 gives no NaN.
            float yaw = MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            float pitch = MathF.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            screen.Append($"Camera: {camera.transform.position} yaw {yaw:0.0} pitch {pitch:0.0} fov {camera.fieldOfView:0.0}\n");
        }
        var weapons = LocalPlayer()?.GetComponent<WeaponManager>();
        if (weapons != null)
            screen.Append($"View model: {weapons.ViewModelParent.localPosition}\n");

        // Spawned root copies are counted by name, so two bodies show as "DeadBody(Clone) x2";
        // with none, "World: " stands alone.
        var copies = Object.FindObjectsByType<Transform>().Where(t => t.parent == null && t.gameObject.name.EndsWith("(Clone)"))
            .GroupBy(t => t.gameObject.name).Select(g => $"{g.Key} x{g.Count()}");
        screen.Append($"World: {string.Join(", ", copies)}\n");
        foreach (var other in Object.FindObjectsByType<PlayerSetup>().Where(p => !p.IsOwner))
            screen.Append($"Player {other.OwnerClientId} at {other.transform.position}\n");
        screen.Append($"Clipboard: {GUIUtility.systemCopyBuffer}");
        return screen.ToString();
    }
}
