// Stand-in for the Tapjoy ad SDK (namespace TapjoyUnity): it connects at once, a requested
// placement is ready, and content shown is dismissed at once. No ad is fetched or shown.
using System;

namespace TapjoyUnity {
	public static class Tapjoy {
		public static bool IsConnected;

		public static void Connect() {
			IsConnected = true;
		}
	}

	public class TJPlacement {
		public static event Action<TJPlacement> OnContentDismiss;
		string name;
		bool contentReady;

		public static TJPlacement CreatePlacement(string name) {
			return new TJPlacement { name = name };
		}

		public void RequestContent() {
			contentReady = true;
		}

		public bool IsContentReady() {
			return contentReady;
		}

		public void ShowContent() {
			contentReady = false;
			Console.WriteLine("ad: Tapjoy " + name + " shown and dismissed");
			OnContentDismiss(this);
		}
	}
}
