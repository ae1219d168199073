// Stands in for Prime31 StoreKit's StoreKitBinding: a billing stand-in that sells nothing, so every purchase fails.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StoreKitBinding
{
    /// <summary>
    /// Stand-in only, for tests; nothing in the game or the host sets it. While set, a product
    /// list request that asks for its productIdentifier gets that product back (no price), and the
    /// next purchase of it ends in this transaction instead of failing; it is then cleared.
    /// </summary>
    public static StoreKitTransaction StandInTestPurchase;

    private static readonly List<StoreKitTransaction> pending = new List<StoreKitTransaction>();

    /// <summary>
    /// Answers on the next frame with the products on sale among those asked for: none, but for
    /// a test's purchase.
    /// </summary>
    public static void requestProductData(string[] productIdentifiers)
    {
        var products = new List<StoreKitProduct>();
        StoreKitTransaction test = StandInTestPurchase;
        if (test != null && Array.IndexOf(productIdentifiers, test.productIdentifier) >= 0)
            products.Add(new StoreKitProduct { productIdentifier = test.productIdentifier });
        StandIn.Post(() => StoreKitManager.RaiseProductListReceived(products));
    }

    /// <summary>
    /// Ends on the next frame in the failed event; nothing is paid.
    /// </summary>
    public static void purchaseProduct(string productIdentifier, int quantity)
    {
        StoreKitTransaction test = StandInTestPurchase;
        if (test != null && test.productIdentifier == productIdentifier)
        {
            StandInTestPurchase = null;
            if (!StoreKitManager.autoConfirmTransactions)
                pending.Add(test);
            StandIn.Post(() => StoreKitManager.RaisePurchased(test));
            return;
        }
        StandIn.Post(() => StoreKitManager.RaisePurchaseFailed("Purchases are not available: there is no store."));
    }

    public static void finishPendingTransactions()
    {
        pending.Clear();
    }
}
