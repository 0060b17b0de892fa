/*
 * Handles in-app purchases through static calls into an Android activity. Start registers the
 * product list, and the native side answers by calling the public OnStore* methods with JSON
 * strings. Any price report sets initialized. BuyPack and RestorePurchase store the caller's
 * success and failure delegates, which OnStoreItemPurchased later invokes. Before initialized is
 * set, those requests fail at once. Only one pair of callbacks is held, so a new request replaces
 * the delegates of the previous one.
 */
using UnityEngine;
using Fla;

using System;

public class InappObject : MonoBehaviour
{
	bool initialized;

	public delegate void InappSuccesfull (Packs pack);

	public delegate void InappFailed ();

	static InappObject inapp;

	/// <summary>
	/// Looks up the scene instance on first access and caches it. It returns null if there is no
	/// instance in the scene.
	/// </summary>
	public static InappObject Get {
		get {
			if (inapp == null) {
				inapp = FindObjectOfType<InappObject> ();
			}
			return inapp;
		}
	}


	InappSuccesfull inappSuccesfullCallback;
	InappFailed inappFailedCallback;

	public static string kUnavailablePrice = "Unavailable";

	public enum Packs
	{
		remove_ads,
		RestorePurchase
	}

	string packToBuy;

	struct OnStoreItemPriceReceivedJson
	{
			public string pcode;
			public string pricetag;
	
			public double price;
	}

	struct OnStoreItemPurchasedJson
	{
			public string pcode;
			public string error;
	
	}

	struct OnStoreRestoreFinishedJson
	{
			public string error;
	}

	public void OnStoreItemPriceReceived (string json)
	{


		Debug.LogWarningFormat ("OnStoreItemPriceReceived ({0})", json);

		// Any price callback marks the store as ready, whatever its JSON contains.
		initialized = true;

	}

	public void OnStoreItemPurchased (string json)
	{

		Debug.LogWarningFormat ("OnStoreItemPurchased ({0})", json);
		OnStoreItemPurchasedJson response = JsonUtility.FromJson<OnStoreItemPurchasedJson> (json);

		// An empty or missing error means success. pcode must match a Packs member name exactly,
		// or Enum.Parse throws.
		if (String.IsNullOrEmpty (response.error)) {

			Packs packSucces = (Packs)Enum.Parse (typeof(Packs), response.pcode);

		

			if (inappSuccesfullCallback != null)
				inappSuccesfullCallback (packSucces);
			
		}

		else {
			
			if (inappFailedCallback != null)
				inappFailedCallback ();
			
		}

	
	}

	public void OnStoreRestoreFinished (string json)
	{


		Debug.LogWarningFormat ("OnStoreRestoreFinished ({0})", json);

	
	}

	public string GetPrice (Packs pack)
	{

		return GetPriceByString(pack.ToString());

	}

	/*
	 * Android interaction
	 * 
	 */



	void InitWithProducts (string[] productsArray)
	{
		string products = string.Empty;
		// Joins product ids with "|" between them, so {"a","b"} gives "a|b" with no trailing
		// separator.
		for (int i = 0; i < productsArray.Length; i++) {
			if (i != 0) {
				products += "|";
			}
			products += productsArray [i];
		}


		Debug.LogFormat ("InitWithProducts - START");

		AndroidJavaClass androidJavaObject = new AndroidJavaClass ("com.pelrinia.spiral.SpiralActivity");

		androidJavaObject.CallStatic ("Static_InitWithProducts", products);

		Debug.LogFormat ("InitWithProducts - END");
	}

	public string GetPriceByString (string pack)
	{

		AndroidJavaClass androidJavaObject = new AndroidJavaClass ("com.pelrinia.spiral.SpiralActivity");

		string price = androidJavaObject.CallStatic<string> ("Static_GetPriceByString", pack);

		return price;

	}

	public float GetPriceNumberByString (string pack)
	{

		AndroidJavaClass androidJavaObject = new AndroidJavaClass ("com.pelrinia.spiral.SpiralActivity");

		float price = androidJavaObject.CallStatic<float> ("Static_GetPriceNumberByString", pack);

		return price;

	}

	void InitiatePurchase (string pack)
	{
		Debug.LogFormat ("InitiatePurchase - START");
		AndroidJavaClass androidJavaObject = new AndroidJavaClass ("com.pelrinia.spiral.SpiralActivity");

		androidJavaObject.CallStatic ("Static_InitiatePurchase", pack);

		Debug.LogFormat ("InitiatePurchase - START");
	}

	void RestorePurchases ()
	{

		AndroidJavaClass androidJavaObject = new AndroidJavaClass ("com.pelrinia.spiral.SpiralActivity");

		androidJavaObject.CallStatic ("Static_RestorePurchases");

	}

	void Start ()
	{
	
		// Only remove_ads is registered with the store.
		InitWithProducts (new string[]{ Packs.remove_ads.ToString () });
	}

	public void RestorePurchase (InappSuccesfull inappSuccesfullCallback, InappFailed inappFailedCallback)
	{
		this.inappFailedCallback = inappFailedCallback;
		this.inappSuccesfullCallback = inappSuccesfullCallback;
		packToBuy = Packs.RestorePurchase.ToString ();


		// If initialized is not set, the failure callback runs synchronously inside this call.
		if (initialized) {

			RestorePurchases ();

		} else {




			if (inappFailedCallback != null)
				inappFailedCallback ();
			
		}

	}

	public void BuyPack (string pack, InappSuccesfull inappSuccesfullCallback, InappFailed inappFailedCallback)
	{
		this.inappFailedCallback = inappFailedCallback;
		this.inappSuccesfullCallback = inappSuccesfullCallback;
		packToBuy = pack.ToString ();




		if (initialized) {
			InitiatePurchase (pack);


		} else {


		



			if (inappFailedCallback != null)
				inappFailedCallback ();
		
		}
	

		
	}
}
