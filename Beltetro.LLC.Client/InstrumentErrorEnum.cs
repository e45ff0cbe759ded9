namespace Beltetro.LLC.Client
{
    /// <summary>
    /// Error codes the client checks in InstrumentErrorException.ErrorCode.
    /// </summary>
    internal enum InstrumentErrorEnum
    {
        UnexpectedPassFailFlag = 13,    // the comms flag was cleared before the last transaction
        /// <summary>
        /// Implicitly 14, one past UnexpectedPassFailFlag; inserting a member between them shifts
        /// it.
        /// </summary>
        NoFilterSlider
    }

    /// <summary>
    /// Status values of a simulated result.
    /// </summary>
    internal enum ERROR_TYPE
    {
        NO_ERROR = 0
    }
}
