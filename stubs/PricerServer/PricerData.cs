// Stand-in replacement of the Pricer electronic-shelf-label web service: the in-memory records
// it keeps besides items (which are kept as the JSON the app sent). Public so tests can check them.
namespace PricerServer;

/// <summary>One label-to-item link (JSON: barcode, itemId, displayPosition, facings).</summary>
public sealed class EslLink
{
    public string Barcode { get; set; }
    public string ItemId { get; set; }
    public int DisplayPosition { get; set; }
    public string Facings { get; set; }
}

/// <summary>One shelf label, keyed by its barcode; its links live in PricerServerHost.Links.</summary>
public sealed class EslLabel
{
    public string Barcode { get; set; }
    public string ModelName { get; set; }
    public string PlLocation { get; set; }
    public List<EslFlash> Flashes { get; } = new List<EslFlash>();
    public int FlashCount => Flashes.Count;
}

/// <summary>One accepted flash request (JSON: duration, realTime, color, flashType).</summary>
public sealed class EslFlash
{
    public int Duration { get; set; }
    public bool RealTime { get; set; }
    public string Color { get; set; }
    public int FlashType { get; set; }
    public DateTime At { get; set; }
}
