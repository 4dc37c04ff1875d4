namespace ExtLink
{
    /// <summary>
    /// Specifies the type of external link command.
    /// </summary>
    internal enum ExternalLinkCommandType
    {
        Transmit = 1,
        Response = 2
    }
}
