// Stand-ins for the small plug-ins the game uses: Flurry analytics (logs the event), the Flash
// conversion tool's child lookup, an inspector-only attribute, and namespaces that a using names.
using System;
using UnityEngine;

namespace UniLibInternal
{
	public class FlurryWrapper
	{
		public static void LogEvent(string eventName)
		{
			Debug.Log("[Flurry] " + eventName);
		}
	}
}

// Only a using names these (the last two are the developer library's); a namespace exists once it
// holds a type.
namespace TiTool
{
	internal static class Namespace { }
}

namespace Beltelio
{
	internal static class Namespace { }
}

namespace Obnedor.UI
{
	internal static class Namespace { }
}

namespace Obnedor.ErrorController
{
	internal static class Namespace { }
}

// Finds a child object by name anywhere below this object.
public class SwfEmptyObjectChildrenDictionay : MonoBehaviour
{
	public GameObject Get(string name)
	{
		Transform found = transform.FindPath(name);
		return found != null ? found.gameObject : null;
	}
}

[AttributeUsage(AttributeTargets.Field)]
public class CompactAttribute : Attribute
{
}
