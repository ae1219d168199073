namespace Store.Model
{
    /// <summary>
    /// An in-app purchase for the server to check: the store's receipt with the price and
    /// currency the store showed.
    /// </summary>
    public class VerifyPayment
    {
        public VerifyPayment() { }

        public string TransactionReceipt { get; set; }
        public string Price { get; set; }
        public string CurrencyCode { get; set; }
    }
}
