// Stand-in for SA.GIF's Recorder: keeps its camera's last few seconds of frames and saves them as an animated GIF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;

namespace SA.GIF
{
	public class Recorder : MonoBehaviour
	{
		public int FPS = 15;
		public string SavedFilePath { get; private set; }
		public event Action<int, string> OnFileSaved;

		const float Seconds = 3;
		const int Width = 200;
		readonly List<RenderTexture> ring = new List<RenderTexture>();
		int oldest, frameWidth, frameHeight;
		float nextFrame;
		bool recording = true;
		Texture2D grab;
		static int workers;

		// Oldest first.
		public RenderTexture[] Frames
		{
			get
			{
				var frames = new RenderTexture[ring.Count];
				for (int i = 0; i < frames.Length; i++) frames[i] = ring[(oldest + i) % ring.Count];
				return frames;
			}
		}

		void OnEnable()
		{
			StartCoroutine(Capture());
		}

		// After the cameras have drawn: the camera's target texture when it has one, otherwise the screen.
		IEnumerator Capture()
		{
			Camera cam = GetComponent<Camera>();
			while (enabled)
			{
				yield return new WaitForEndOfFrame();
				if (!recording || !cam.enabled || Time.unscaledTime < nextFrame) continue;
				nextFrame = Time.unscaledTime + 1f / FPS;
				RenderTexture source = cam.targetTexture;
				int w = source != null ? source.width : Screen.width, h = source != null ? source.height : Screen.height;
				if (grab == null || grab.width != w || grab.height != h) grab = new Texture2D(w, h);
				Read(source, grab);
				RenderTexture frame;
				if (ring.Count < Mathf.Max(1, (int)(FPS * Seconds)))
				{
					if (ring.Count == 0)
					{
						frameWidth = Width;
						frameHeight = Mathf.Max(1, Width * h / w);
					}
					ring.Add(frame = new RenderTexture(frameWidth, frameHeight, 0));
				}
				else
				{
					frame = ring[oldest];
					oldest = (oldest + 1) % ring.Count;
				}
				Graphics.Blit(grab, frame);
			}
		}

		static void Read(RenderTexture source, Texture2D into)
		{
			RenderTexture active = RenderTexture.active;
			RenderTexture.active = source;
			into.ReadPixels(new Rect(0, 0, into.width, into.height), 0, 0);
			into.Apply();
			RenderTexture.active = active;
		}

		// Stops recording; the frames are encoded and written on a worker thread, then OnFileSaved is raised here.
		public void Save()
		{
			recording = false;
			RenderTexture[] frames = Frames;
			var gif = new GifAnimationFrame[frames.Length];
			var tex = new Texture2D(frameWidth, frameHeight);
			int w = frameWidth, h = frameHeight;
			for (int f = 0; f < frames.Length; f++)
			{
				Read(frames[f], tex);
				Color[] pixels = tex.GetPixels();
				var rgb = new byte[w * h * 3];
				// The engine's rows run bottom up, the GIF's top down.
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						Color c = pixels[(h - 1 - y) * w + x];
						int i = (y * w + x) * 3;
						rgb[i] = Byte(c.r);
						rgb[i + 1] = Byte(c.g);
						rgb[i + 2] = Byte(c.b);
					}
				gif[f] = new GifAnimationFrame(rgb, TimeSpan.FromSeconds(1.0 / FPS));
			}
			string path = Path.Combine(Application.persistentDataPath, "gif_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".gif");
			int worker = ++workers;
			Task task = Task.Run(() =>
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, GifEncoder.EncodeAnimation(gif, w, h, 3, new GifEncodeOptions()));
			});
			StartCoroutine(Saved(task, worker, path));
		}

		IEnumerator Saved(Task task, int worker, string path)
		{
			do yield return null; while (!task.IsCompleted);
			task.Wait();
			SavedFilePath = path;
			if (OnFileSaved != null) OnFileSaved(worker, path);
		}

		static byte Byte(float v)
		{
			return (byte)Math.Clamp((int)Math.Round(v * 255), 0, 255);
		}
	}
}
