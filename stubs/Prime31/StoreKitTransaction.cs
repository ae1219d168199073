// Stands in for Prime31 StoreKit's StoreKitTransaction: a purchase the store has made.
public class StoreKitTransaction
{
    public string productIdentifier = string.Empty;
    public string base64EncodedTransactionReceipt = string.Empty;
}
