// Stand-in for Colorful's Pixelate post effect: nothing is drawn, only its enabled state counts.
using UnityEngine;

namespace Colorful
{
	public class Pixelate : MonoBehaviour
	{
	}
}
