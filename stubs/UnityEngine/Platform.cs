// Stand-in for the game engine's platform services (UnityEngine): input that the host sets for a frame,
// Application, Ping and WWW over the real network (pointed at this machine by settings), audio holders
// and the log.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum KeyCode { O = 111 }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    /// <summary>Input state of the current frame. The host sets it; the presses last until the frame ends.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly bool[] held = new bool[3], pressed = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => touches.Length;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => pressed[button];
        public static Touch GetTouch(int index) => touches[index];
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static void SetMouseButton(int button, bool down)
        {
            pressed[button] = down && !held[button];
            held[button] = down;
        }

        public static void SetTouches(params Touch[] current) => touches = current;
        public static void SetAxisRaw(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(pressed);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string persistentDataPath => Engine.DataPath;
        /// <summary>NotReachable unless the host says otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; }
    }

    /// <summary>An ICMP echo. Every address goes to Ping.Redirect, which points at this machine.</summary>
    public sealed class Ping
    {
        public static string Redirect = "127.0.0.1";
        readonly System.Net.NetworkInformation.Ping sender = new System.Net.NetworkInformation.Ping();
        readonly Task<System.Net.NetworkInformation.PingReply> reply;

        public Ping(string address)
        {
            reply = sender.SendPingAsync(Redirect, 1000);
        }

        /// <summary>Waits for the answer the first time it is asked, so runs do not depend on the wall clock.</summary>
        public bool isDone
        {
            get
            {
                try
                {
                    return reply.Wait(2000) && reply.Result.Status == System.Net.NetworkInformation.IPStatus.Success;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        public void DestroyPing() => sender.Dispose();
    }

    public sealed class WWWForm
    {
        readonly List<(string name, string text, byte[] data, string fileName)> fields = new List<(string, string, byte[], string)>();

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value, null, null));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat") => fields.Add((fieldName, null, contents, fileName));

        internal HttpContent Content()
        {
            var multipart = new MultipartFormDataContent();
            foreach (var f in fields)
                if (f.data == null)
                    multipart.Add(new StringContent(f.text), f.name);
                else
                    multipart.Add(new ByteArrayContent(f.data), f.name, f.fileName);
            return multipart;
        }
    }

    /// <summary>An HTTP request; the standard http_proxy setting decides where it goes.</summary>
    public sealed class WWW
    {
        /// <summary>A root that HTTPS answers are trusted under beside the system's: the host points it at a replacement server on this machine.</summary>
        public static X509Certificate2 TrustedRoot;
        readonly Task<(byte[] body, string error)> request;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            request = Send(url, form);
        }

        static async Task<(byte[], string)> Send(string url, WWWForm form)
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            var handler = new HttpClientHandler { UseProxy = !string.IsNullOrEmpty(proxy), Proxy = string.IsNullOrEmpty(proxy) ? null : new WebProxy(proxy), ServerCertificateCustomValidationCallback = Trusted };
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
            try
            {
                HttpResponseMessage answer = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Content());
                return (await answer.Content.ReadAsByteArrayAsync(), answer.IsSuccessStatusCode ? null : (int)answer.StatusCode + " " + answer.ReasonPhrase);
            }
            catch (Exception e)
            {
                return (new byte[0], e.Message);
            }
        }

        // The system's checks; where only the chain failed them, a chain to TrustedRoot passes.
        static bool Trusted(HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors || TrustedRoot == null)
                return errors == SslPolicyErrors.None;
            using var own = new X509Chain();
            own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            own.ChainPolicy.CustomTrustStore.Add(TrustedRoot);
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return own.Build(certificate);
        }

        public byte[] bytes => request.Result.body;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        /// <summary>Null when the answer came with a success status.</summary>
        public string error => request.Result.error;

        internal void Wait() => request.Wait();
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        // Editor gizmos: nothing is drawn.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }
}
