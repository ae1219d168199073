// Stands in for Prime31 StoreKit's StoreKitManager: the store's answers, raised on the frame thread.
using System;
using System.Collections.Generic;

public static class StoreKitManager
{
#pragma warning disable 0067 // the stand-in never raises the cancel, list-failure and restore events

    /// <summary>
    /// When false, a purchase waits for the game to confirm it (awaiting confirmation event)
    /// instead of ending in the successful event.
    /// </summary>
    public static bool autoConfirmTransactions = true;

    public static event Action<List<StoreKitProduct>> productListReceivedEvent;
    public static event Action<string> productListRequestFailedEvent;
    public static event Action<StoreKitTransaction> productPurchaseAwaitingConfirmationEvent;
    public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
    public static event Action<string> purchaseCancelledEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<string> restoreTransactionsFailedEvent;
    public static event Action restoreTransactionsFinishedEvent;

    internal static void RaiseProductListReceived(List<StoreKitProduct> products)
    {
        if (productListReceivedEvent != null)
            productListReceivedEvent(products);
    }

    internal static void RaisePurchased(StoreKitTransaction transaction)
    {
        Action<StoreKitTransaction> handler = autoConfirmTransactions ? purchaseSuccessfulEvent : productPurchaseAwaitingConfirmationEvent;
        if (handler != null)
            handler(transaction);
    }

    internal static void RaisePurchaseFailed(string error)
    {
        if (purchaseFailedEvent != null)
            purchaseFailedEvent(error);
    }
}
