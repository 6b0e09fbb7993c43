using System;

namespace Oblatix.CyveTor.Plugins.Activities
{
    /// <summary>
    /// An activity that belongs to exactly one group; its text defaults to its title.
    /// </summary>
    public class SingleGroupActivity : Activity
    {
        private readonly Func<Activity, string> getText;

        public SingleGroupActivity(Func<Activity, string> getText = null)
        {
            this.getText = getText;
        }

        public override string ToString()
        {
            return getText != null ? getText(this) : GetTitle();
        }
    }
}
