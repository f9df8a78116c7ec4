/*
 * Specializes the generic pricer repository for Item, passing the web data object through to the
 * base constructor.
 */
using LanvaTix.Models;
using LanvaTix.Models.Pricer;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LanvaTix.Data
{
    class PricerItemRepo : PricerGenericRepo<Item>
    {
        private readonly PricerWebData webData;
        public PricerItemRepo(PricerWebData webData) : base(webData)
        {
            
        }
    }
}
