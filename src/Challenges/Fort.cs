namespace Creed_Arena.Challenges
{
    /// <summary>
    /// Card 5: the Fort survival challenge; FortMP already holds its solo side.
    /// </summary>
    public class Fort : FortMP
    {
        public Fort(CreedArena game)
            : base(game)
        {
        }
    }
}
