namespace LanvaTix
{
    /// <summary>
    /// Each name is the suffix of its "FBAudio:" and "FBVib:" settings.
    /// </summary>
    public enum FeedbackType
    {
        ItemFound,
        ItemNotFound,
        ItemAdded,
        ItemDeleted,
        ItemAutoModified,
        GeneralError,
        GeneralSuccess,
        GeneralPrompt,
        NetworkError,
        NetworkLost,
        NetworkConnected,
        NetworkSignalLow
    }
}
