namespace Renberen.Entidades
{
    /// <summary>
    /// The user's wallet and its balance.
    /// </summary>
    public class WalletVM
    {
        public string WalletId { get; set; }
        public string BusinessId { get; set; }
        public decimal Balance { get; set; }
    }
    /// <summary>
    /// One wallet movement.
    /// </summary>
    public class WalletLogVM
    {
    }
}
