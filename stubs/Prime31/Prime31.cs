// Stand-in for Prime31 Google IAB (Android billing): no store here, so billing answers unpaid: every purchase fails through funcPurchaseFailedEvent, unless a test approved it with GoogleIAB.approveNextPurchaseForTest.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GooglePurchase
	{
		public string productId;
		public string developerPayload;
		public string originalJson;
		public string signature;

		public override string ToString()
		{
			return "<GooglePurchase> productId: " + productId + ", developerPayload: " + developerPayload;
		}
	}

	public static class GoogleIAB
	{
		public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;

		private static string publicKey;
		private static bool autoVerifySignatures = true;
		// Purchases made and not yet consumed; queryInventory returns them.
		private static List<GooglePurchase> ownedPurchases = new List<GooglePurchase>();
		// Set only by approveNextPurchaseForTest; the next purchaseProduct uses it up.
		private static GooglePurchase approvedPurchase;

		public static void init(string key)
		{
			publicKey = key;
			Debug.Log("[billing] init");
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			autoVerifySignatures = shouldVerify;
		}

		// Succeeds with the purchases approved and not yet consumed.
		public static void queryInventory(string[] skus)
		{
			List<GooglePurchase> purchases = new List<GooglePurchase>(ownedPurchases);
			GoogleIABEventListener.Post(l => {
				if (l.funcQueryInventorySucceededEvent != null)
					l.funcQueryInventorySucceededEvent(new List<GooglePurchase>(purchases));
			});
		}

		// Fails, unless a test approved this one purchase.
		public static void purchaseProduct(string sku, string developerPayload)
		{
			GooglePurchase approved = approvedPurchase;
			approvedPurchase = null;
			if (approved == null)
			{
				string error = "Purchase failed: billing is not available";
				Debug.Log("[billing] " + sku + ": " + error);
				GoogleIABEventListener.Post(l => {
					if (l.funcPurchaseFailedEvent != null)
						l.funcPurchaseFailedEvent(error, BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE);
				});
				return;
			}
			GooglePurchase purchase = new GooglePurchase();
			purchase.productId = sku;
			purchase.developerPayload = developerPayload;
			purchase.originalJson = approved.originalJson;
			purchase.signature = approved.signature;
			ownedPurchases.Add(purchase);
			Debug.Log("[billing] " + sku + ": purchased");
			GoogleIABEventListener.Post(l => {
				if (l.funcPurchaseSucceededEvent != null)
					l.funcPurchaseSucceededEvent(purchase);
			});
		}

		public static void consumeProduct(string sku)
		{
			int i = ownedPurchases.FindIndex(p => p.productId == sku);
			if (i >= 0)
				ownedPurchases.RemoveAt(i);
		}

		// Test hook, the only way a purchase succeeds: the next purchaseProduct call succeeds once with a
		// purchase of the asked product carrying this receipt and signature. A second call before that
		// purchase replaces the first.
		public static void approveNextPurchaseForTest(string originalJson, string signature)
		{
			GooglePurchase p = new GooglePurchase();
			p.originalJson = originalJson;
			p.signature = signature;
			approvedPurchase = p;
		}

		// Test hook: forgets the pending approval and the unconsumed purchases.
		public static void resetForTest()
		{
			approvedPurchase = null;
			ownedPurchases.Clear();
		}
	}

	// The project's copy of the listener: the game sets the func* fields; each event reaches every live
	// listener on the next frame, in its Update, as the plugin's messages do.
	public class GoogleIABEventListener : MonoBehaviour
	{
		public Action<List<GooglePurchase>> funcQueryInventorySucceededEvent;
		public Action<GooglePurchase> funcPurchaseSucceededEvent;
		public Action<string, int> funcPurchaseFailedEvent;

		// Live listeners and the events waiting for each one's next Update.
		private static Dictionary<GoogleIABEventListener, List<Action<GoogleIABEventListener>>> pending = new Dictionary<GoogleIABEventListener, List<Action<GoogleIABEventListener>>>(ReferenceEqualityComparer.Instance);

		public GoogleIABEventListener()
		{
			Register(this);
		}

		void Awake()
		{
			// A clone made by Instantiate may skip the constructor.
			Register(this);
		}

		void OnDestroy()
		{
			pending.Remove(this);
		}

		private static void Register(GoogleIABEventListener l)
		{
			if (!pending.ContainsKey(l))
				pending[l] = new List<Action<GoogleIABEventListener>>();
		}

		internal static void Post(Action<GoogleIABEventListener> ev)
		{
			// A destroyed listener equals null, as in Unity.
			List<GoogleIABEventListener> dead = new List<GoogleIABEventListener>();
			foreach (KeyValuePair<GoogleIABEventListener, List<Action<GoogleIABEventListener>>> kvp in pending)
			{
				if (kvp.Key == null)
					dead.Add(kvp.Key);
				else
					kvp.Value.Add(ev);
			}
			foreach (GoogleIABEventListener l in dead)
				pending.Remove(l);
		}

		void Update()
		{
			List<Action<GoogleIABEventListener>> evs;
			if (!pending.TryGetValue(this, out evs) || evs.Count == 0)
				return;
			pending[this] = new List<Action<GoogleIABEventListener>>();
			foreach (Action<GoogleIABEventListener> ev in evs)
				ev(this);
		}
	}

	// Base class the game derives BuyStoneManager from; it adds nothing here.
	public class MonoBehaviourGUI : MonoBehaviour
	{
	}
}
