// Stands in for Prime31 StoreKit's StoreKitProduct: a product the store offers.
public class StoreKitProduct
{
    public string productIdentifier = string.Empty;
    public string price = string.Empty;
    public string currencyCode = string.Empty;
}
