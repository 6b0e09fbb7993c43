using Oblatix.CyveTor.Shared;
using CyveTor.Client.Tracker;
using CyveTor.Client.Tracker.Win;

namespace Plugins.Skype
{
    /// <summary>
    /// Defines type of list item.
    /// </summary>
    public enum ListType
    {
        /// <summary>
        /// Each value names one kind of list read from the chat window.
        /// </summary>
        ContactList,
        ConversationHistoryPanel,
        BotList
    }
}
