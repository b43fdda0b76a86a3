using System;

namespace Creed_Arena.Storage
{
    /// <summary>
    /// One saved entry of the ranking chart; Type is the ChartItem.Type value.
    /// </summary>
    public class ItemData
    {
        public string Name;
        public int Type;
        public DateTime TimeStamp;
        public int Fans;
    }
}
