using System;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// How the client offers a kind of source in its list of sources to add.
    /// </summary>
    public class SourceType
    {
        private readonly Func<string> getDisplayName;
        private Func<string> getDescription;

        /// <summary>
        /// DisplayName calls getDisplayName on every read, so the name is never cached here.
        /// </summary>
        public SourceType(string name, Func<string> getDisplayName, int order = 0)
        {
            Name = name;
            this.getDisplayName = getDisplayName;
            Order = order;
        }

        public string Name { get; }

        public string DisplayName => getDisplayName();

        public int Order { get; }

        public string HelpTopic { get; private set; }

        public SourceTypeIcon Icon { get; private set; }

        /// <summary>
        /// Null while no description function has been set.
        /// </summary>
        public string Description => getDescription?.Invoke();

        public StandardSourceCategories Category { get; private set; }

        /// <summary>
        /// The With methods change this instance and return it for chaining. Every holder of the
        /// same instance sees the change.
        /// </summary>
        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon(SourceTypeIcon icon)
        {
            Icon = icon;
            return this;
        }

        public SourceType WithDescription(Func<string> getDescription)
        {
            this.getDescription = getDescription;
            return this;
        }

        public SourceType WithCategory(StandardSourceCategories category)
        {
            Category = category;
            return this;
        }
    }
}
