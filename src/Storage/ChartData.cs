/*
 * Container for a list of item records.
 */
using System.Collections.Generic;

namespace Creed_Arena.Storage {
    public class ChartData {
        public List<ItemData> Items;
        public ChartData() {
            // Starts empty, so callers can add items right after construction.
            Items = new List<ItemData>();
        }
    }
}
