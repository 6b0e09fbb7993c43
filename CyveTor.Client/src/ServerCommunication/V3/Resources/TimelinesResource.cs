namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// The list of timelines as one resource body.
    /// </summary>
    public class TimelinesResource {
        public TimelineResource[] Timelines { get; set; }
    }
}
