namespace pure.utils.atlaspack
{
    /// <summary>
    /// One rectangle to place: the caller gives width, height and id, and a pack sets x, y and
    /// status Done.
    /// </summary>
    public struct TextureArea
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public int id;
        public Status status;

        public enum Status
        {
            Ongoing,
            Done
        }
    }
}
