using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Common.AppSettings
{
    /// <summary>
    /// The settings other parts of the application send while it runs. Added last, they override
    /// the settings of every file; they start empty and are not kept after the application ends.
    /// </summary>
    public class MessagingSettingsSource : MemorySettingsSource
    {
        public MessagingSettingsSource()
            : base(new DynamicSettings())
        {
        }
    }
}
