/*
 * Binds the generic repository to Label, adding no behaviour of its own.
 */
using LanvaTix.Models.Pricer;

namespace LanvaTix.Data
{
    internal class PricerLabelRepo: PricerGenericRepo<Label>
    {
        public PricerLabelRepo(PricerWebData webData) : base(webData)
        {
        }
    }
}
