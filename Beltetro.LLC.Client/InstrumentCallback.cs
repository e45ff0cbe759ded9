namespace Beltetro.LLC.Client
{
    /// <summary>
    /// A shared signature for callbacks that only need the client instance.
    /// </summary>
    public delegate void InstrumentCallback(InstrumentClient client);   // default callback
    public delegate void TimeElapsedCallback(long timeElapsed);			// used for timer callbacks
}
