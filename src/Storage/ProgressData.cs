using System.Collections.Generic;

namespace Creed_Arena.Storage
{
    /// <summary>
    /// Saved card collection: one entry per card in card order, the unlock count, the selected
    /// card and the difficulty level.
    /// </summary>
    public class ProgressData
    {
        public List<ChallengeData> Challenges = new List<ChallengeData>();
        public int Unlocked;
        public int Selected;
        public float Level;
    }

    public class ChallengeData
    {
        public string Status;
        public int SupportersWon;
    }
}
