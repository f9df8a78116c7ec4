/*
 * Holds connection settings for the pricing web service: a base URL and API path each for
 * authentication and for core calls, and a user name and password. It also holds default label
 * prefixes and label length, plus Enabled and UseM2M switches.
 */
namespace LanvaTix.Models.Pricer
{
    public class PricerWebSettings
    {
        public string SecurityBaseURL { get; set; } = "https://central-manager.store.example";
        public string SecurityAPIURL { get; set; } = "/api/public/auth/v1/";

        public string BaseURL { get; set; } = "https://core-lab.store.example";
        public string APIURL { get; set; } = "/api/public/core/v1/";
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";

        public string LabelPrefixes { get; set; } = "N410";
        public int LabelLength { get; set; } = 17;

        public PricerWebSettings() { }
        public bool Enabled { get; set; }
        public bool UseM2M { get; set; }
    }
}
