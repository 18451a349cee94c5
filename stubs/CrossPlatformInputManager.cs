// Stand-in for the standard assets' cross-platform input: named virtual axes that the host or on-screen controls set.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

		public static bool AxisExists(string name)
		{
			return axes.ContainsKey(name);
		}

		public static void RegisterVirtualAxis(VirtualAxis axis)
		{
			axes[axis.name] = axis;
		}

		// 0 for an axis that is not registered.
		public static float GetAxis(string name)
		{
			VirtualAxis axis;
			return axes.TryGetValue(name, out axis) ? axis.GetValue : 0;
		}

		public class VirtualAxis
		{
			public string name { get; private set; }
			float value;

			public VirtualAxis(string name)
			{
				this.name = name;
			}

			public void Update(float value)
			{
				this.value = value;
			}

			public float GetValue
			{
				get { return value; }
			}
		}
	}
}
