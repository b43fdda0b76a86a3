namespace Creed_Arena
{
    // First byte of every network packet; the numbers are those the senders write.
    public enum PacketType
    {
        Status = 0, Death = 1, GunDrop = 2, GunTake = 3, MeleeDamage = 4,
        GunMove = 10, LiftUpdate = 11, GunRemove = 12, TeamList = 13, ReadyPlayer = 14, Score = 99
    }

    // The same first byte as read by MultiPlayer.
    public enum MsgType
    {
        Fragged = 1, Ready = 14
    }
}
