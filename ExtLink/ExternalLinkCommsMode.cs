namespace ExtLink
{
    /// <summary>
    /// Specifies the communication mode of an external link.
    /// </summary>
    public enum ExternalLinkCommsMode
    {
        Synchronous = 0,
        Asynchronous = 1
    }
}
