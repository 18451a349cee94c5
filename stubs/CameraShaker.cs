// Stand-in for the EZCameraShake asset: one-off shakes that offset the local pose of the camera it is on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
	public class CameraShaker : MonoBehaviour
	{
		public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
		public Vector3 DefaultRotInfluence = new Vector3(1, 1, 1);

		class Shake
		{
			public float magnitude, roughness, fadeIn, fadeOut, seed, tick, time;
			public Vector3 posInfluence, rotInfluence;
		}

		readonly List<Shake> shakes = new List<Shake>();
		Vector3 posOffset;
		Quaternion rotOffset = Quaternion.identity;

		/// <summary>
		/// This stub's ShakeOnce returns nothing, unlike EZCameraShake's, which returns the
		/// CameraShakeInstance it starts.
		/// </summary>
		public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
		{
			shakes.Add(new Shake { magnitude = magnitude, roughness = roughness, fadeIn = fadeInTime, fadeOut = fadeOutTime,
				seed = UnityEngine.Random.Range(0f, 100f), posInfluence = DefaultPosInfluence, rotInfluence = DefaultRotInfluence });
		}

		// Takes back last frame's offset and adds the sum of the running shakes, so the camera's own motion is kept.
		void LateUpdate()
		{
			if (shakes.Count == 0) return;
			Vector3 pos = Vector3.zero, rot = Vector3.zero;
			foreach (Shake s in shakes)
			{
				s.time += Time.deltaTime;
				s.tick += Time.deltaTime * s.roughness;
				float fade = s.time < s.fadeIn ? s.time / s.fadeIn : Mathf.Max(0, 1 - (s.time - s.fadeIn) / s.fadeOut);
				Vector3 n = new Vector3(Noise(s.seed, s.tick), Noise(s.seed + 31, s.tick), Noise(s.seed + 67, s.tick)) * (s.magnitude * fade);
				pos += new Vector3(n.x * s.posInfluence.x, n.y * s.posInfluence.y, n.z * s.posInfluence.z);
				rot += new Vector3(n.x * s.rotInfluence.x, n.y * s.rotInfluence.y, n.z * s.rotInfluence.z);
			}
			shakes.RemoveAll(s => s.time >= s.fadeIn + s.fadeOut);
			Quaternion r = shakes.Count == 0 ? Quaternion.identity : Quaternion.Euler(rot.x, rot.y, rot.z);
			if (shakes.Count == 0) pos = Vector3.zero;
			transform.localPosition += pos - posOffset;
			transform.localRotation = transform.localRotation * new Quaternion(-rotOffset.x, -rotOffset.y, -rotOffset.z, rotOffset.w) * r;
			posOffset = pos;
			rotOffset = r;
		}

		// Smooth noise in -0.5..0.5.
		static float Noise(float seed, float x)
		{
			return (float)(Math.Sin(x * 2.1 + seed) + Math.Sin(x * 3.7 + seed * 1.3)) * 0.25f;
		}
	}
}
