namespace QuanoRia.Royalty.Shared
{
    /// <summary>
    /// Wrapper every API call answers with: the outcome, a message for the user and the data.
    /// </summary>
    public class ServiceResponse<T>
    {
        public bool Success { get; set; } = true;
        public string Message { get; set; } = "";
        public T Data { get; set; }
    }
}
