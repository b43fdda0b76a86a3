/*
 * Keeps a popularity chart of named contestants, each a ChartItem whose displayed supporters count
 * eases toward a target, wantedSupporters. Items holds every entry in chart order and Players
 * holds the human entries; AddPlayer puts the same object in both lists, so a change made through
 * either is shared. Initialize clears everything and asks storage to load the chart, SetData
 * merges loaded records, and GetData builds the record set to save. UpdateScore raises targets,
 * Update animates the counts and re-sorts, and GetRank and GetContestants read positions from the
 * sorted Items list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

using Creed_Arena.Storage;
using Creed_Arena.Menus;



namespace Creed_Arena
{
    public class PopChart
    {
        CreedArena game;

        /// <summary>
        /// Every chart entry; it is re-sorted with ChartItem.CompareItem after each change, so a
        /// list index gives the rank.
        /// </summary>
        public List<ChartItem> Items;

        /// <summary>
        /// The human entries; index 0 is the reference point for GetContestants.
        /// </summary>
        public List<ChartItem> Players;

        public int PlayerCount
        {
            get { return Players.Count; }
        }

        public int OldSupporters = 0, NewSupporters = 0;

        public PopChart(CreedArena game)
        {
            this.game = game;

            Items = new List<ChartItem>();
            Players = new List<ChartItem>();
        }

        public void Initialize()
        {
            Players.Clear();
            Items.Clear();

            OldSupporters = 0;
            NewSupporters = 0;

            game.Storage.StorageOperation(StorageClass.Operation.LoadChart);
        }

        public void CreateItems()
        {
            // Adds 68 fixed names, 17 of each type. Only the entries added by this call, from
            // oldCount on, get random supporters, so items already in the list keep their counts.
            int oldCount = Items.Count;

            Items.Add(new ChartItem(game, "Karloff", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Kyle", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Arj", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Clint Gut", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Klacker", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Bjorn", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Bruiser", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Danil", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Dmitri", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Taras", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Yakov", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Tera Karn", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Klukas", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Gormoff", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Sledger", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Rags", ChartItem.Type.Kremlin));
            Items.Add(new ChartItem(game, "Scorcher", ChartItem.Type.Kremlin));

            Items.Add(new ChartItem(game, "BRAVO 169", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "ALPHA 32", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "XRAY 921", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "DELTA 5", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "308", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "T85", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "T86", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "ROMEO 3", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "1011000", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "ZULU 101", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "3C", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "12B KILO", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "bit 5", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "F-32", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "F-95", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "D-12", ChartItem.Type.Android));
            Items.Add(new ChartItem(game, "ZX35", ChartItem.Type.Android));

            Items.Add(new ChartItem(game, "Korf 'gah", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Thor", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Oden Ten", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Baal Tar", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Darnt Mun", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Spar 'nu", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Moor Tu", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Kling 05", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Lord Darius", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Oblor Ra", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Moonfus Ra", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Rorlon", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Toorlong", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Gore the Great", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Lispus", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Flagan Sen", ChartItem.Type.DeathKnight));
            Items.Add(new ChartItem(game, "Sirius Go", ChartItem.Type.DeathKnight));

            Items.Add(new ChartItem(game, "Markus B", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tom .50 Cal", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Joe Corekill", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Stinger 8", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Till Spartan", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Athens", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Nathan XX", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Bomber", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Captain 5", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Dawgz", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Mornn", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Brad Gunn", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Gunner", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Swanny", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Lenard 1", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "X Ray", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Atlantis", ChartItem.Type.WildCat));
            
            for (int i = oldCount; i < Items.Count; i++)
            {
                ChartItem item = Items[i];
                // The displayed and target counts start equal, so a new entry does not animate;
                // the int cast drops any fraction.
                item.supporters = game.Random(120000);
                item.wantedSupporters = (int)item.supporters;
            }

            Items.Sort(ChartItem.CompareItem);
        }

        public void AddDummyItems()
        {
            Items.Add(new ChartItem(game, "Tester01", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester02", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester03", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester04", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester05", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester06", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester07", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester08", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester09", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester10", ChartItem.Type.WildCat));
            Items.Add(new ChartItem(game, "Tester11", ChartItem.Type.WildCat));

            // Unlike CreateItems, this randomizes every entry, including ones already in the list,
            // and gives each a timestamp of a random tick count.
            foreach (ChartItem item in Items)
            {
                item.supporters = game.Random(10000);
                item.wantedSupporters = (int)item.supporters;
                item.TimeStamp = new DateTime(game.Random(10000));
            }

            Items.Sort(ChartItem.CompareItem);
        }

        public void SetData(ChartData data)
        {
            int slot;
            ChartItem item;

            // A record whose name matches a player updates that player's counts in place and keeps
            // its TimeStamp. Any other record becomes a new entry appended to Items, because only
            // Players is searched for a match. Items is not re-sorted here.
            foreach (ItemData itemData in data.Items)
            {
                slot = FindItem(Players, itemData.Name);
                if (slot != -1)
                {
                    item = Players[slot];
                    item.supporters = itemData.Fans;
                    item.wantedSupporters = itemData.Fans;
                }
                else
                {
                    item = new ChartItem(game, itemData.Name, (ChartItem.Type) itemData.Type);
                    item.TimeStamp = itemData.TimeStamp;
                    item.wantedSupporters = itemData.Fans;
                    item.supporters = itemData.Fans;
                    Items.Add(item);
                }
            }
        }

        public ChartData GetData()
        {
            ChartItem item;
            // Each HumanPlayer must already have an entry in Players under the same Name, because
            // the FindItem index is used directly; those entries are stamped with the current
            // time.
            foreach (Player player in game.Players)
            {
                if (! (player is Creed_Arena.Players.HumanPlayer))
                    continue;

                item = Players[FindItem(Players, player.Name)];
                item.TimeStamp = DateTime.Now;
            }

            ChartData data = new ChartData();
            ItemData dataItem;

            foreach (ChartItem chartItem in Items)
            {
                dataItem = new ItemData();
                dataItem.Name = chartItem.name;
                dataItem.Type = (int) chartItem.type;
                dataItem.TimeStamp = chartItem.TimeStamp;
                // Saves the displayed count, truncated, rather than wantedSupporters; calling
                // CalcFinalSupporters first makes the two equal.
                dataItem.Fans = (int)chartItem.supporters;
                data.Items.Add(dataItem);
            }


            return data;
            
        }

        /// <summary>
        /// The rank is the 1-based position in Items, so it reflects the last sort; an entry
        /// missing from Items gives 0.
        /// </summary>
        public int GetRank(int player)
        {
            return Items.IndexOf(Players[player]) + 1;
        }

        public int PlayerSupporters(int player)
        {
            return (int) Players[player].supporters;
        }

        /// <summary>
        /// Searches only Items for an exact name and returns the first hit or null; UpdateScore
        /// relies on the null to ignore unknown names.
        /// </summary>
        public ChartItem FindItem(string name)
        {
            foreach (ChartItem item in Items)
                if (item.name == name)
                    return item;

            return null;
        }

        int FindItem(List<ChartItem> list, string name)
        {
            return list.FindIndex(item => item.name == name);
        }

        public void AddPlayer(string name)
        {
            // An orange, partly transparent color marks the player's row. Merging into Items first
            // carries a saved entry's target count into the new object, and the Players merge then
            // replaces any earlier object with that name.
            ChartItem item = new ChartItem(game, name, ChartItem.Type.WildCat);
            item.color = new Color(255, 150, 0, 200);
            MergeItem(Items, item);
            MergeItem(Players, item);

            Items.Sort(ChartItem.CompareItem);
        }

        /// <summary>
        /// Replaces any entry with the same name by item, carrying over that entry's target and
        /// snapping the displayed count to it. For example, if a loaded entry with 500 fans shares
        /// the name, the new object gets 500 and the old one is removed. The item always ends up
        /// last, so callers must re-sort.
        /// </summary>
        private void MergeItem(List<ChartItem> list, ChartItem item)
        {
            int slot = FindItem(list, item.name);
            if (slot != -1)
            {
                item.wantedSupporters = list[slot].wantedSupporters;
                item.supporters = item.wantedSupporters;
                list.RemoveAt(slot);
            }
            list.Add(item);
        }

        public void UpdateScore(string name, int increase)
        {
            ChartItem item = FindItem(name);
            if (item != null)
            {
                // Only the target changes here; Update eases supporters toward it over later
                // calls.
                item.wantedSupporters += increase;
                item.TimeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// Collects count names of the given type near Players[0]. It first walks toward lower
        /// indexes, starting just before the player; once it passes index 0, it walks toward higher
        /// indexes, starting just after the player. For example, if indexes 1, 4 and 5 match, the
        /// player is at 3 and count is 3, it picks 1, then 4, then 5. Players must be non-empty,
        /// and once the first walk runs out, enough matching entries must lie after the player or
        /// the index runs past the end of the list.
        /// </summary>
        public string[] GetContestants(ChartItem.Type type, int count)
        {
            string[] names = new string[count];

            int slot = Items.IndexOf(Players[0]) - 1;

            bool layover = false;

            for (int i = 0; i < count; i++)
            {
                if (! layover)
                {
                    while ((slot >= 0) && (Items[slot].type != type))
                        slot--;

                    if (slot < 0)
                    {
                        // Starting one past the player, as the first walk started one before it,
                        // means the player's own entry is never picked.
                        slot = Items.IndexOf(Players[0]) + 1;
                        layover = true;
                    }
                }
                if (layover)
                    while (Items[slot].type != type)
                        slot++;

                names[i] = Items[slot].name;
                if (layover)
                    slot++;
                else
                    slot--;
            }

            return names;
        }

        public bool Update(float dt)
        {
            // Closes 1.5% of the gap per call while the count is more than 20 below target, so
            // 1000 heading for 3000 becomes 1030. Within 20 of the target, or above it, the count
            // snaps straight to the target. Steps are per call and are not scaled by dt.
            foreach (ChartItem item in Items)
            {
                if (item.supporters < item.wantedSupporters - 20)
                    item.supporters += (item.wantedSupporters - item.supporters) * 0.015f;
                else
                    item.supporters = item.wantedSupporters;
            }

            // Re-sorting on every call keeps the ranks following the animated counts; the method
            // always returns false.
            Items.Sort(ChartItem.CompareItem);
            return false;
        }

        /// <summary>
        /// Skips the animation so that every entry shows its final count, then re-sorts so the
        /// ranks match.
        /// </summary>
        public void CalcFinalSupporters()
        {
            foreach (ChartItem item in Items)
            {
                item.supporters = item.wantedSupporters;
            }

            Items.Sort(ChartItem.CompareItem);
        }
    }
}
