namespace Oblatix.CyveTor.Plugins.Groups
{
    /// <summary>
    /// A group of activities on a timeline: its label, key, colour (ARGB), image and source id.
    /// </summary>
    public class Group
    {
        private string label;
        private string key;
        private string sourceId;
        private int color;
        private byte[] image;

        public string GetLabel() { return label; }
        public void SetLabel(string value) { label = value; }

        public string GetKey() { return key; }
        public void SetKey(string value) { key = value; }

        public string GetSourceId() { return sourceId; }
        public void SetSourceId(string value) { sourceId = value; }

        public int GetColor() { return color; }
        public void SetColor(int value) { color = value; }

        public byte[] GetImage() { return image; }
        public void SetImage(byte[] value) { image = value; }
    }
}
