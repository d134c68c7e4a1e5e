// Stand-in for the Muneris SDK (ads, analytics, app store, remote settings). Not rebuilt: events
// are logged, a purchase is logged and answered unpaid, and the remote settings are what a test or
// the host puts in Cargo.
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Muneris
{
	public class Muneris
	{
		public static Hashtable Cargo = new Hashtable();

		public static Hashtable GetCargo() { return Cargo; }
	}
}

namespace Muneris.AppEvent
{
	public static class AppEvents
	{
		public static void Report(string name, Hashtable parameters)
		{
			Debug.Log("event " + name + ": " + string.Join(", ", parameters.Keys.Cast<object>().Select(k => k + "=" + parameters[k])));
		}
	}
}

namespace Muneris.VirtualStore
{
	public static class VirtualStore
	{
		/// <summary>The store's answer to a purchase that was not paid, with the package asked for.</summary>
		public static event System.Action<string> PurchaseFailed;

		public static void Purchase(string packageId)
		{
			Debug.Log("store: purchase of " + packageId + " requested");
			// No billing service here: every purchase answers unpaid.
			Debug.Log("store: " + packageId + " not paid");
			if (PurchaseFailed != null) PurchaseFailed(packageId);
		}
	}
}
