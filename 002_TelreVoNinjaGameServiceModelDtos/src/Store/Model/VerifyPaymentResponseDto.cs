namespace Store.Model
{
    /// <summary>
    /// IsValid is true only when the server accepted the receipt; ProductId is the store's
    /// product id the receipt is for.
    /// </summary>
    public class VerifyPaymentResponseDto
    {
        public VerifyPaymentResponseDto() { }

        public bool IsValid { get; set; }
        public string ProductId { get; set; }
    }
}
