using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Premium jam weeks (rounds), bought in the store or given with a gift code. The server keeps the player's
	/// premium rounds: SavePurchase sends the purchase (servlet "savepremiumpurchase"), which the server grants after
	/// checking the store's receipt or the gift code; then the current jam round, which tells the rounds left, is
	/// fetched again.
	/// </summary>
	public class PremiumJam :
		Pollable
	{
		/// <summary>The outcome of one saved purchase; poll it until isDone.</summary>
		public class PurchaseListener :
			Pollable
		{
			readonly PremiumJam premiumJam;
			FileCacheListener roundListener;

			internal PurchaseListener (PremiumJam premiumJam)
			{
				this.premiumJam = premiumJam;
			}

			public Boolean isDone { get; private set; }

			public Boolean succeeded { get; private set; }

			public String errorMessage { get; private set; }

			/// <summary>The server saved the purchase, the player now having premiumRoundsLeft: done when the round tells them.</summary>
			internal void Saved (long premiumRoundsLeft)
			{
				roundListener = new FileCacheListener (delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, String errorMessage) {
					roundListener = null;
					if (status != FileCacheStatus.Success) {
						Finish (false, errorMessage);
					} else if (premiumJam.jamManager.cachedJamRound.Get ().premiumRoundsLeft != premiumRoundsLeft) {
						Finish (false, "The jam round does not show your " + premiumRoundsLeft + " premium weeks yet");
					} else {
						Finish (true, null);
					}
				});
				premiumJam.jamManager.cachedJamRound.RefreshNow (roundListener);
			}

			internal void Finish (Boolean succeeded, String errorMessage)
			{
				this.succeeded = succeeded;
				this.errorMessage = errorMessage;
				isDone = true;
			}

			public void Poll ()
			{
				premiumJam.Poll ();
				if (roundListener != null) {
					roundListener.Poll ();
				}
			}
		}

		/// <summary>Shows a spinner while the purchase is saved, then calls onSuccess, or tells the failure and calls onFinish.</summary>
		public class PurchaseApplyActivity :
			Pollable
		{
			PurchaseListener listener;
			readonly Action onSuccess;
			readonly Action onFinish;
			readonly SharedActivityPopup activityPopup = new SharedActivityPopup ();

			public PurchaseApplyActivity (PurchaseListener listener, Action onSuccess, Action onFinish)
			{
				this.listener = listener;
				this.onSuccess = onSuccess;
				this.onFinish = onFinish;
			}

			public void Show ()
			{
				activityPopup.Show ("Applying your premium weeks...");
			}

			public void Poll ()
			{
				if (listener == null) {
					return;
				}
				listener.Poll ();
				if (!listener.isDone) {
					return;
				}
				PurchaseListener done = listener;
				listener = null;
				activityPopup.Hide ();
				if (done.succeeded) {
					onSuccess ();
				} else {
					Alert.Show ("Your premium weeks could not be applied: " + done.errorMessage, Alert.Type.Ok, delegate(MessagePopup popup, String action) {
						onFinish ();
					});
				}
			}
		}

		readonly JamManager jamManager;

		public PremiumJam (JamManager jamManager)
		{
			this.jamManager = jamManager;
		}

		/// <summary>Saves numRounds premium rounds bought (receipt) or given (giftCode) on the server.</summary>
		public PurchaseListener SavePurchase (int numRounds, PurchaseReceipt receipt, String giftCode)
		{
			var listener = new PurchaseListener (this);
			var data = new Dictionary<String, object> {
				{ "numRounds", numRounds },
				{ "giftCode", giftCode }
			};
			if (receipt != null) {
				data ["receipt"] = new Dictionary<String, object> {
					{ "purchaseId", receipt.purchaseId },
					{ "store", receipt.storeName },
					{ "data", receipt.data }
				};
			}
			jamManager.requestHandler.SendRequest ("savepremiumpurchase", data, delegate(IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				if (success) {
					listener.Saved (responseData.GetRequiredValue<long> ("premiumRoundsLeft"));
				} else {
					listener.Finish (false, responseData.GetValue<String> ("errorMessage", status.ToString ()));
				}
			});
			return listener;
		}

		public void Poll ()
		{
			jamManager.requestHandler.Poll ();
		}
	}
}
