namespace Creed_Arena.Challenges
{
    /// <summary>
    /// Card 5: the Fort survival challenge, written as FortMP (which already has the solo side).
    /// </summary>
    public class Fort : FortMP
    {
        public Fort(CreedArena game)
            : base(game)
        {
        }
    }
}
