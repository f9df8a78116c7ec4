/*
 * Round-trips a ClientDTO through the data layer's serializer, reached by reflection, and checks
 * that request parameters and response objects of mixed runtime types come back intact.
 */
using System.Reflection;
using LanvaTix.Models;
using Xunit;

namespace LanvaTix.Tests
{
    /// <summary>The frame payload every back-office request and reply travels in.</summary>
    public class DtoSerializerTests
    {
        /// <summary>
        /// Resolved by full name from the assembly that defines ClientDTO; if the name does not
        /// resolve, GetType returns null and each test fails at the first GetMethod call.
        /// </summary>
        static readonly Type Serializer = typeof(ClientDTO).Assembly.GetType("LanvaTix.Data.DTO_Serializer");

        /// <summary>
        /// Both serializer methods are static, so Invoke is given a null target.
        /// </summary>
        static ClientDTO RoundTrip(ClientDTO dto)
        {
            var bytes = (byte[])Serializer.GetMethod("SerializeToByteArray").Invoke(null, new object[] { dto });
            return (ClientDTO)Serializer.GetMethod("Deserialize").Invoke(null, new object[] { bytes });
        }

        [Fact]
        public void ListPayloadsAndParametersSurviveTheRoundTrip()
        {
            var dto = new ClientDTO("7", "1.1", "AddBarcodeToItemNumber", new List<string> { "1001", "0123" }, null);
            dto.ResponseObjects.Add(new List<Barcode> { new Barcode { ItemNumber = "1001", Data = "0123", CodeType = "B" } });
            dto.ResponseObjects.Add(new InventoryItemPlus { ItemNumber = "1001", Price = 2.5 });

            var back = RoundTrip(dto);

            Assert.Equal(dto.ClientRequestID, back.ClientRequestID);
            Assert.Equal(new[] { "1001", "0123" }, back.Parameters);
            // The serializer has to keep the concrete runtime type of each ResponseObjects entry,
            // a generic List<Barcode> included, or these IsType checks fail.
            var barcodes = Assert.IsType<List<Barcode>>(back.ResponseObjects[0]);
            Assert.Equal("0123", Assert.Single(barcodes).Data);
            Assert.Equal(2.5, Assert.IsType<InventoryItemPlus>(back.ResponseObjects[1]).Price);
        }
    }
}
