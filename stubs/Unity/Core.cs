// Stand-in for Unity's value types and static services: vectors, colours, Mathf, Random, Debug, Time,
// Screen, Application, PlayerPrefs (kept in a plain file), Input (set by the host's console) and assets
// such as Sprite, Texture2D (real pixels), Renderer, AudioSource and WebCamTexture (no device).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public override string ToString()
        {
            return "(" + x.ToString("F2", CultureInfo.InvariantCulture) + ", " + y.ToString("F2", CultureInfo.InvariantCulture) + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public override string ToString()
        {
            return "(" + x.ToString("F2", CultureInfo.InvariantCulture) + ", " + y.ToString("F2", CultureInfo.InvariantCulture) + ", " + z.ToString("F2", CultureInfo.InvariantCulture) + ")";
        }
    }

    public struct Quaternion
    {
        internal Vector3 euler;

        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            // Unity reports Euler angles in the range 0 to 360, but the remainder here keeps the
            // sign. Euler(-90, 0, 0).eulerAngles gives x = -90, where Unity gives 270. Only the
            // angles are stored.
            return new Quaternion { euler = new Vector3(x % 360, y % 360, z % 360) };
        }

        public Vector3 eulerAngles
        {
            get { return euler; }
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
        public static Color gray { get { return grey; } }

        public static bool operator ==(Color x, Color y)
        {
            return Math.Abs(x.r - y.r) < 1e-5 && Math.Abs(x.g - y.g) < 1e-5 && Math.Abs(x.b - y.b) < 1e-5 && Math.Abs(x.a - y.a) < 1e-5;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public bool Equals(Color other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is Color c && this == c;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(r, g, b, a);
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Clamp(int v, int min, int max) { return Math.Clamp(v, min, max); }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }
    }

    public static class Debug
    {
        // Every line logged, for the host's console and for tests.
        public static readonly List<string> lines = new List<string>();
        public static TextWriter output = TextWriter.Null;

        static void Write(string level, object message)
        {
            string line = level + message;
            lock (lines)
            {
                lines.Add(line);
            }
            output.WriteLine(line);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("warning: ", message); }
        public static void LogError(object message) { Write("error: ", message); }
        public static void LogException(Exception e) { Write("exception: ", e); }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// deltaTime is fixed at 0.02 unless the host writes it, where Unity measures it each
        /// frame. time moves only when the host sets it.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        Landscape = 3,
        LandscapeRight = 4
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static ScreenOrientation orientation = ScreenOrientation.Landscape;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>
        /// The dpi is fixed at 96, where Unity reports the display's value, or 0 when it cannot
        /// tell.
        /// </summary>
        public static float dpi = 96f;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        Android = 11
    }

    public enum UserAuthorization
    {
        WebCam = 1
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string productName = "Program";
        public static string version = "1.0";

        // A desktop player grants the request at once.
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new AsyncOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }
    }

    // Kept in a plain file, one `key<TAB>type<TAB>value` a line.
    public static class PlayerPrefs
    {
        public static string path = "playerprefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                values[line.Substring(0, tab)] = Unescape(line.Substring(tab + 1));
                            }
                        }
                    }
                }
                return values;
            }
        }

        // Forgets what was read, so that the next read comes from the file at `path` again.
        public static void Reload()
        {
            values = null;
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 'n' ? '\n' : s[i] == 't' ? '\t' : s[i]);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Every Set rewrites the whole file at once, where Unity writes PlayerPrefs to disk
            // only on Save or on quit.
            Save();
        }

        public static void Save()
        {
            File.WriteAllLines(path, Values.Select(kv => kv.Key + "\t" + Escape(kv.Value)));
        }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // Values are kept as text without their type. After SetString("k", "5"), GetInt("k")
            // gives 5, where Unity returns the default for a key stored as another type. Text that
            // does not parse, such as "5a", gives defaultValue.
            return Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }
    }

    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        JoystickButton0 = 330
    }

    public enum TouchPhase
    {
        Moved = 1
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    // No device: the host's console presses keys, each for one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            down.Add(key);
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            // This gives the same answer as GetKeyDown: a key counts only in the frame it was
            // pressed. Unity's GetKey stays true for every frame the key is held.
            return down.Contains(key);
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Outside the texture, coordinates are clamped, as with the default wrap mode.
        public Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = c;
            }
        }

        /// <summary>
        /// The body is empty. Unity uploads the pixels to the GPU on Apply, but here nothing is
        /// drawn and reads come from the same array that SetPixel writes.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    // No sound device: it counts what it was asked to play.
    public class AudioSource : Behaviour
    {
        public int plays;

        public void Play()
        {
            plays++;
        }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
    }

    public class WebCamTexture : Texture
    {
        // A desktop with no camera.
        public static WebCamDevice[] devices
        {
            get { return new WebCamDevice[0]; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        internal static int activeIndex;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.LoadScene(sceneBuildIndex, mode == LoadSceneMode.Additive);
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            Engine.UnloadScene(sceneBuildIndex);
            return new AsyncOperation();
        }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = activeIndex };
        }
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public static bool HasUserAuthorizedPermission(string permission)
        {
            // This always returns false, and the request below shows nothing, so a permission is
            // never reported as granted. On Android, Unity asks the user.
            return false;
        }

        public static void RequestUserPermission(string permission)
        {
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0
    }
}
