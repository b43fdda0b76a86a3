namespace Creed_Arena
{
    // A level mesh's Tag: the kinds of part it is (flags).
    class PartTypeHolder
    {
        public PartType Type = PartType.Normal;
    }
}
