namespace MivaTia.PrimeHandle.Utils
{
    /// <summary>
    /// HTTP request method of an HTTPWorker
    /// </summary>
    public enum HTTPRequestType
    {
        /// <summary>
        /// a form POST
        /// </summary>
        Post
    }
}
