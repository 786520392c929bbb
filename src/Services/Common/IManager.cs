namespace QuanoRia.Royalty.Client.Services.Common
{
    /// <summary>
    /// Marks the client's API services.
    /// </summary>
    public interface IManager
    {
    }
}
