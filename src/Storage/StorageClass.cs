/*
 * Saves and loads player progress and the chart as XML files in the user's application-data
 * folder. File names are keyed by format version, game mode and, outside two-player modes, the
 * player name. StorageOperation runs the chosen operation synchronously on the caller's thread.
 * The class also broadcasts chart entries to the network session on a timer and merges entries it
 * receives, keeping only higher supporter counts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.IO;
using System.Xml.Serialization;

namespace Creed_Arena.Storage
{
    public class StorageClass
    {
        /// <summary>
        /// Because the version leads every file prefix, a different number reads and writes a
        /// separate set of files.
        /// </summary>
        const int version = 102;

        CreedArena game;
        StorageDevice device;
        Object stateobj;

        public string PlayerName { set { name = value; } }

        // Threading Status

        public enum Operation
        {
            LoadProgress,
            SaveProgress,
            LoadChart,
            SaveChart,
            COUNT
        }

        enum OperationStatus
        {
            None,
            Processing,
            Waiting
        }

        /// <summary>
        /// There is one status slot per Operation, sized by COUNT.
        /// </summary>
        OperationStatus[] operationPending = new OperationStatus[(int)Operation.COUNT];

        // Pump scores to live chart

        float broadcastTime = 1000;
        /// <summary>
        /// Accumulates the dt passed to PumpScores and is compared with broadcastTime, so both use
        /// the same units.
        /// </summary>
        public float broadcastTimer = 0;
        string name = "";
        float selectorTimer = 100000f;

        public StorageClass(CreedArena game)
        {
            this.game = game;

            for (int i = 0; i < (int)Operation.COUNT; i++)
                operationPending[i] = OperationStatus.None;
        }

        public void StorageOperation(Operation operation)
        {
            PerformOperation(operation);
        }
       
        void MakeChart()
        {
            if (game.NetworkGame)
                game.Chart.AddDummyItems();
            else
                game.Chart.CreateItems();
        }

        /// <summary>
        /// A skipped LoadChart still needs a chart, so a fresh one is built. Every operation's
        /// status is then cleared.
        /// </summary>
        void DoNoAction(Operation operation)
        {
            if (operation == Operation.LoadChart)
                MakeChart();

            operationPending[(int)operation] = OperationStatus.None;
        }

        void PerformOperation(Operation operation)
        {
            // Any I/O or serialization exception is caught here. Only LoadChart reacts to it; the
            // other operations leave game state as it was.
            try
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Creed Arena\\";

                FileStream stream;
                string filename;
                XmlSerializer serializer;

                // Example: in coop with version 102, the prefix becomes "102_coop_". In single
                // player with name P1, it becomes "P1_102_solo_". A network game that is not
                // two-player gives "P1_102_live_".
                string prefix = "solo_";
                if (game.NetworkGame)
                    prefix = "live_";
                else if (game.TwoPlayer || game.Menu.TwoPlayer)
                    prefix = "coop_";

                prefix = version.ToString() + "_" + prefix;

                if (!game.TwoPlayer && !game.Menu.TwoPlayer)
                    prefix = name + "_" + prefix;

                switch (operation)
                {
                    case Operation.LoadProgress:
                        filename = Path.Combine(root, prefix + "progress.sav");
                        // A missing progress file leaves the card collection's progress untouched.
                        if (!File.Exists(filename))
                            break;
                        using (stream = File.Open(filename, FileMode.Open))
                        {
                            serializer = new XmlSerializer(typeof(ProgressData));
                            ProgressData pdata = (ProgressData)serializer.Deserialize(stream);
                            game.CardCollection.SetProgress(pdata);
                        }
                        break;

                    case Operation.SaveProgress:
                        filename = Path.Combine(root, prefix + "progress.sav");
                        using (stream = File.Open(filename, FileMode.Create))
                        {
                            ProgressData progress = game.CardCollection.GetProgress();
                            serializer = new XmlSerializer(typeof(ProgressData));
                            serializer.Serialize(stream, progress);
                        }
                        break;

                    case Operation.LoadChart:
                        filename = Path.Combine(root, prefix + "chart.sav");
                        if (!File.Exists(filename))
                        {
                            // With no chart file, a new chart is built just as after a read
                            // failure.
                            MakeChart();
                        }
                        else
                        {
                            using (stream = File.Open(filename, FileMode.Open))
                            {
                                serializer = new XmlSerializer(typeof(ChartData));
                                ChartData cdata = (ChartData)serializer.Deserialize(stream);
                                game.Chart.SetData(cdata);
                            }
                        }
                        break;

                    case Operation.SaveChart:
                        // When GetRank(0) is 1, both save files are deleted instead of writing the
                        // chart, so the next load starts a new chart.
                        if (game.Chart.GetRank(0) == 1)
                        {
                            File.Delete(Path.Combine(root, prefix + "progress.sav"));
                            File.Delete(Path.Combine(root, prefix + "chart.sav"));
                        }
                        else
                        {
                            filename = Path.Combine(root, prefix + "chart.sav");
                            using (stream = File.Open(filename, FileMode.Create))
                            {
                                ChartData chart = game.Chart.GetData();
                                serializer = new XmlSerializer(typeof(ChartData));
                                serializer.Serialize(stream, chart);
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // A chart that can't be read is made anew, as a missing one is.
                if (operation == Operation.LoadChart)
                    MakeChart();
            }
        }

        void EmptyCallback(IAsyncResult result)
        {
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Pump scores over network

        public void PumpScores(float dt)
        {
            // The timer keeps any overshoot instead of resetting to zero. Example: 990 + 30 = 1020
            // sends one packet and leaves 20. At most one packet goes out per call, however large
            // dt is.
            broadcastTimer += dt;
            if (broadcastTimer < broadcastTime)
                return;
            broadcastTimer -= broadcastTime;

            // The chart item to broadcast is picked with game.Random over the current item count.
            int which = game.Random(game.Chart.Items.Count);
            PumpScore(which);
        }

        public void PumpLocalScore()
        {
            int players = 1;
            if (game.TwoPlayer) players = 2;

            for (int i=0; i<players; i++)
            {
                // Only the local player's own chart entries are sent, one per local player.
                int which = game.Chart.Items.IndexOf(game.Chart.FindItem(game.Players[i].Name));
                PumpScore(which);
            }
        }

        void PumpScore(int which)
        {
            PacketWriter writer = game.Multiplayer.PacketWriter;
            // The shared packet writer is locked so two packets cannot interleave their fields.
            lock (writer)
            {
                // The field order here (supporters, name, ticks) matches the order ReceiveScore
                // reads them after the type byte.
                writer.Write((byte)PacketType.Score); // chart packet
                ChartItem item = game.Chart.Items[which];
                writer.Write(item.wantedSupporters);
                writer.Write(item.name);
                writer.Write(item.TimeStamp.Ticks);
                game.Multiplayer.LocalGamer.SendData(writer, SendDataOptions.None);
            }
        }

        public void ReceiveScore(PacketReader reader)
        {
            int supporters = reader.ReadInt32();
            string netname = reader.ReadString();
            long ticks = reader.ReadInt64();
            // Out-of-range ticks from the network are dropped, because the DateTime constructor
            // would throw on them.
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                return;
            DateTime time = new DateTime(ticks);

            ChartItem item = game.Chart.FindItem(netname);
            if (item != null)
            {
                // Only a strictly larger supporter count is accepted, and the timestamp updates
                // with it. Equal or lower counts change nothing.
                if (item.wantedSupporters < supporters)
                {
                    item.TimeStamp = time;
                    item.wantedSupporters = supporters;
                }
            }
            else
            {
                // An unknown name is added as a WildCat entry, with both supporter fields set to
                // the received count.
                item = new ChartItem(game, netname, ChartItem.Type.WildCat);
                item.supporters = supporters;
                item.wantedSupporters = supporters;
                item.TimeStamp = time;
                game.Chart.Items.Add(item);
            }
        }
    }

}
