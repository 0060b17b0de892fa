/*
 * Tests the remove-ads purchase and its restore through InappObject, with AndroidSide answering
 * the Android store calls. Build can step three frames first so the store has answered before any
 * buy; the callbacks add entries to a list as later frames run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class InappTests : IDisposable
{
    readonly string country = Environment.GetEnvironmentVariable("COUNTRY_CODE");
    readonly string prefs = Environment.GetEnvironmentVariable("PREFS_FILE");

    public void Dispose()
    {
        AndroidSide.Reset();
        Environment.SetEnvironmentVariable("COUNTRY_CODE", country);
        File.Delete(Environment.GetEnvironmentVariable("PREFS_FILE"));
        Environment.SetEnvironmentVariable("PREFS_FILE", prefs);
    }

    static InappObject Build(bool storeAnswered)
    {
        Environment.SetEnvironmentVariable("PREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Environment.SetEnvironmentVariable("COUNTRY_CODE", "US");
        EngineLoop.Reset();
        AndroidJavaClass.Handler = AndroidSide.Call;
        AndroidSide.Reset();
        new GameObject("Profile").AddComponent<Profile>();
        var inapp = new GameObject("InappObject").AddComponent<InappObject>();
        // With storeAnswered false no frame runs, so the store has not answered yet.
        if (storeAnswered)
            Steps();
        return inapp;
    }

    static void Steps()
    {
        for (int i = 0; i < 3; i++)
            EngineLoop.Step();
    }

    // Buys the remove-ads pack; the results fill in as the store answers.
    static List<string> Buy(InappObject inapp)
    {
        var results = new List<string>();
        // The list is returned before any callback has fired; entries appear only during later
        // steps or at once on an early failure.
        inapp.BuyPack(InappObject.Packs.remove_ads.ToString(), pack => results.Add(pack.ToString()), () => results.Add("failed"));
        return results;
    }

    [Fact]
    public void RestoreSucceedsAfterPurchase()
    {
        var inapp = Build(true);
        // This makes the purchase come back paid.
        AndroidSide.purchasesPaid = true;
        Buy(inapp);
        Steps();
        var results = new List<string>();

        inapp.RestorePurchase(pack => results.Add(pack.ToString()), () => results.Add("failed"));
        Steps();

        Assert.Equal(new[] { "RestorePurchase" }, results);
    }

    [Fact]
    public void BuyBeforeTheStoreAnsweredFailsAtOnce()
    {
        var inapp = Build(false);
        AndroidSide.purchasesPaid = true;

        var results = Buy(inapp);

        // The failure comes right away, and the steps afterwards add no second result.
        Assert.Equal(new[] { "failed" }, results);
        Steps();
        Assert.Equal(new[] { "failed" }, results);
    }
}
