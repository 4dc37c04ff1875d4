using System;

namespace ExtLink
{
    /// <summary>
    /// Internal class to hold the message and the time it arrived
    /// </summary>
    internal class ExternalLinkMessageQueueItem
    {
        /// <summary>
        /// Both fields are readonly, so an item never changes after construction.
        /// </summary>
        protected readonly ExternalLinkMessage _message;
        protected readonly DateTime _timeStamp;
        /// <summary>
        /// The queued message
        /// </summary>
        internal ExternalLinkMessage Message => _message;
        /// <summary>
        /// When the message was queued
        /// </summary>
        internal DateTime TimeStamp => _timeStamp;

        internal ExternalLinkMessageQueueItem(ExternalLinkMessage message)
        {
            _message = message;
            // DateTime.Now is local wall-clock time taken at construction, so it can jump with
            // clock or daylight-saving changes when comparing queued items.
            _timeStamp = DateTime.Now;
        }

    }
}
