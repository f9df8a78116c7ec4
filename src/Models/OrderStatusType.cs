namespace LanvaTix.Models
{
    /// <summary>
    /// Order status as stored in Order.Statusty and sent to the server as its integer value.
    /// </summary>
    public enum OrderStatusType
    {
        None = 0,
        Entered = 1,
        Updated = 2,
        Received = 3
    }
}
