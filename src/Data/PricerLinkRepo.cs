/*
 * Binds the generic repository to Link, adding no behaviour of its own.
 */
using LanvaTix.Models.Pricer;

namespace LanvaTix.Data
{
    internal class PricerLinkRepo : PricerGenericRepo<Link>
    {
        public PricerLinkRepo(PricerWebData webData) : base(webData)
        {
        }
    }
}
