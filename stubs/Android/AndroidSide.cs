// Stand-in for the game's Android activity that GDPR.cs and InappObject.cs call through AndroidJavaClass
// (country code and billing). The start program hands it the calls: AndroidJavaClass.Handler = AndroidSide.Call;
// Answers go to the "InappObject" GameObject by UnityPlayer.UnitySendMessage, on a later frame.
// Stand-in only: AndroidSide.purchasesPaid = true makes purchases paid (default: every purchase answers unpaid);
// AndroidSide.Reset() forgets owned products and prices and makes purchases unpaid again.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

public static class AndroidSide
{
    const double Price = 1.99;

    public static bool purchasesPaid;

    static readonly Dictionary<string, double> prices = new Dictionary<string, double>();
    static readonly HashSet<string> owned = new HashSet<string>();

    public static void Reset()
    {
        purchasesPaid = false;
        prices.Clear();
        owned.Clear();
    }

    public static object Call(string method, object[] args)
    {
        switch (method)
        {
            case "Static_GetCountryCode":
                string country = Environment.GetEnvironmentVariable("COUNTRY_CODE");
                return string.IsNullOrEmpty(country) ? "US" : country;
            case "Static_InitWithProducts":
                foreach (string product in ((string)args[0]).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    prices[product] = Price;
                    Send("OnStoreItemPriceReceived", new { pcode = product, pricetag = PriceTag(Price), price = Price });
                }
                return null;
            case "Static_GetPriceByString":
                return prices.ContainsKey((string)args[0]) ? PriceTag(prices[(string)args[0]]) : "Unavailable";
            case "Static_GetPriceNumberByString":
                return prices.ContainsKey((string)args[0]) ? (float)prices[(string)args[0]] : 0f;
            case "Static_InitiatePurchase":
                string pack = (string)args[0];
                string error = !prices.ContainsKey(pack) ? "Unknown product" : purchasesPaid ? "" : "Payment not completed";
                Console.WriteLine("[billing] purchase " + pack + ": " + (error == "" ? "paid" : error));
                if (error == "")
                    owned.Add(pack);
                Send("OnStoreItemPurchased", new { pcode = pack, error = error });
                return null;
            case "Static_RestorePurchases":
                string restoreError = owned.Count > 0 ? "" : "No purchases to restore";
                Console.WriteLine("[billing] restore: " + (restoreError == "" ? string.Join(", ", owned) : restoreError));
                Send("OnStoreItemPurchased", new { pcode = "RestorePurchase", error = restoreError });
                Send("OnStoreRestoreFinished", new { error = restoreError });
                return null;
            default:
                throw new ArgumentException("AndroidSide: unknown method " + method);
        }
    }

    static string PriceTag(double price)
    {
        return "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
    }

    static void Send(string method, object message)
    {
        UnityPlayer.UnitySendMessage("InappObject", method, JsonConvert.SerializeObject(message));
    }
}
