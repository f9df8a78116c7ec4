/*
 * Holds a token response: access token, lifetime and token type.
 */
namespace LanvaTix.Data
{
    public class PricerAuthResponse
    {
        public string access_token { get; set; } = null!;
        public long expires_in { get; set; }
        public string tokenType { get; set; } = null!;
    }
}
