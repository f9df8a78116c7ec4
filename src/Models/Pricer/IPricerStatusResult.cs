namespace LanvaTix.Models.Pricer
{
    /// <summary>
    /// A result the label service reports for a queued request or one of its items.
    /// </summary>
    public interface IPricerStatusResult
    {
        string status { get; set; }
    }
}
