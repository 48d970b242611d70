namespace MivaTia.PrimeHandle
{
    /// <summary>
    /// The answer of a PrimeConnection call: its result, whether it succeeded (1) or not (0),
    /// the status message and the HTTP status code.
    /// </summary>
    public struct ResultStruct
    {
        /// <summary>
        /// The result of the call
        /// </summary>
        public object result;
        /// <summary>
        /// 1 if the call succeeded, 0 if not
        /// </summary>
        public int status;
        /// <summary>
        /// The status message
        /// </summary>
        public string statusMessage;
        /// <summary>
        /// The HTTP status code
        /// </summary>
        public int statusCode;
    }
}
