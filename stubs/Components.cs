// Stand-in for the rest of UnityEngine that the game touches: Camera, AudioListener, AudioSource
// (the speakers: each sound is one console line), AudioClip, Sprite, Texture2D, CanvasGroup, Cursor,
// GUIUtility (the clipboard) and the script attributes.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Console.WriteLine($"Sound: {clip.name} at {volumeScale:0.##} from {gameObject.name}");
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string here; in Unity it reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>
    /// Has no effect here; Unity adds the required component when a component carrying this
    /// attribute is added.
    /// </summary>
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }
}
