// Stand-in for the AdMob SDK (namespace admob): an interstitial loads at once once set up, and
// one shown closes at once. No ad is fetched or shown.
using System;

namespace admob {
	public delegate void AdmobEventHandler(string eventName, string msg);

	public static class AdmobEvent {
		public const string onAdClosed = "onAdClosed";
	}

	public class Admob {
		static Admob instance;
		public event AdmobEventHandler interstitialEventHandler, rewardedVideoEventHandler;
		string interstitialId;
		bool interstitialReady;

		public static Admob Instance() {
			return instance ??= new Admob();
		}

		public void initAdmob(string bannerId, string interstitialId) {
			this.interstitialId = interstitialId;
		}

		public void loadInterstitial() {
			interstitialReady = interstitialId != null;
		}

		public bool isInterstitialReady() {
			return interstitialReady;
		}

		public void showInterstitial() {
			interstitialReady = false;
			Console.WriteLine("ad: AdMob interstitial shown and closed");
			interstitialEventHandler(AdmobEvent.onAdClosed, string.Empty);
		}
	}
}
