// Stand-in for the Unity engine: layout, audio, assets, screen, application, PlayerPrefs and random
// numbers. Not Unity's code; written from what the scripts call. A placeholder clip lasts 10 seconds.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"({x}, {y})";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public override string ToString() => $"RGB({r}, {g}, {b})";
    }

    /// <summary>
    /// Every object starts in the middle of a 1080x1920 screen and fills it.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 position = new Vector2(540, 960);
        public Vector2 sizeDelta = new Vector2(1080, 1920);
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length = 10;
    }

    /// <summary>
    /// Plays for the clip's length from Play or PlayOneShot, or until Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        double end = -1;

        public bool isPlaying => Engine.time < end;

        public void Play()
        {
            end = Engine.time + clip.length;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            end = Engine.time + oneShot.length;
        }

        public void Stop()
        {
            end = -1;
        }
    }

    /// <summary>
    /// The art and songs are not in the repository: each load is a blank placeholder named after
    /// the last part of its path.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            return new T { name = path.Substring(path.LastIndexOf('/') + 1) };
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>
        /// A setting of the stand-in.
        /// </summary>
        public static Resolution currentResolution = new Resolution { width = 1080, height = 1920 };
    }

    public static class Application
    {
        public static int targetFrameRate = 30;

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.running = false;
        }

        /// <summary>
        /// This machine has no store app, so the address is printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            System.Console.WriteLine("OpenURL " + url);
        }
    }

    /// <summary>
    /// Keeps its keys in a plain file, one "key TAB value" a line, read when first used and written
    /// by Save and Application.Quit.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// A setting of the stand-in: the file that holds the keys.
        /// </summary>
        public static string path = "playerprefs.txt";
        static Dictionary<string, string> keys;
        static string readFrom;

        static Dictionary<string, string> Keys
        {
            get
            {
                if (readFrom != path)
                {
                    readFrom = path;
                    keys = File.Exists(path)
                        ? File.ReadLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
                        : new Dictionary<string, string>();
                }
                return keys;
            }
        }

        public static bool HasKey(string key) => Keys.ContainsKey(key);
        public static string GetString(string key) => Keys.GetValueOrDefault(key, "");
        public static int GetInt(string key) => HasKey(key) ? int.Parse(Keys[key]) : 0;
        public static void SetString(string key, string value) => Keys[key] = value;
        public static void SetInt(string key, int value) => Keys[key] = value.ToString();
        public static void SetFloat(string key, float value) => Keys[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static void DeleteKey(string key) => Keys.Remove(key);

        public static void Save()
        {
            File.WriteAllLines(path, Keys.Select(k => k.Key + "\t" + k.Value));
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// The maximum is exclusive.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
