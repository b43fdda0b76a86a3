/*
 * Loads user settings from a text file in the roaming application-data folder, one value per line
 * in a fixed order, and Save writes them back in that same order. A missing file keeps the field
 * defaults. After a full load, a retry.dat value of 2 shows a message, replaces the stored
 * resolution with the safe size passed in and deletes the marker. InitRes fills in a resolution
 * when none was stored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Creed_Arena
{
    public class Options
    {
        public int InvertY=1;
        public float SoundVolume=1.0f;
        public float CrowdVolume = 0.7f;
        public float MusicVolume=1.0f;
        public bool NoMultiSample=false;
        public float MouseSensitivity=0.5f;
        public bool Bloom=true;
        public bool FullScreen=true;
        public Point Resolution = new Point(0, 0);

        string fileName = "options.dat";

        public Options(int safeWidth,int safeHeight)
        {
            string path;
            path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Creed Arena";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path += "\\" + fileName;
            if (!File.Exists(path))
                return;

            StreamReader reader = null;
            string line;
            string[] parts;
            try
            {
                // Fields are assigned as each line parses, so a bad or missing line leaves earlier
                // fields loaded and the rest at their defaults. The retry check is then skipped.
                reader = new StreamReader(path);
                line = reader.ReadLine();
                InvertY = int.Parse(line);
                line = reader.ReadLine();
                SoundVolume = float.Parse(line);
                line = reader.ReadLine();
                CrowdVolume = float.Parse(line);
                line = reader.ReadLine();
                MusicVolume = float.Parse(line);
                line = reader.ReadLine();
                NoMultiSample = bool.Parse(line);
                line = reader.ReadLine();
                MouseSensitivity = float.Parse(line);
                line = reader.ReadLine();
                Bloom = bool.Parse(line);
                line = reader.ReadLine();
                FullScreen = bool.Parse(line);
                line = reader.ReadLine();
                // Resolution is stored as width and height joined by a dot, so "1280.720" gives
                // (1280, 720).
                parts = line.Split(new char[]{'.'});
                Resolution = new Point(int.Parse(parts[0]),int.Parse(parts[1]));
                reader.Close();
            }
            catch (Exception)
            {
                if (reader != null)
                    reader.Close();
                return;
            }

            // Only reached after a successful load. Any retry.dat value other than 2 leaves the
            // file in place.
            path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Creed Arena\\retry.dat";
            if (File.Exists(path))
            {
                reader = new StreamReader(path);
                int readContext = int.Parse(reader.ReadLine());
                reader.Close();
                if (readContext == 2)
                {

                    System.Windows.Forms.MessageBox.Show(String.Format(
                    @"There has been a problem with the resolution {0}x{1} 
                    so it has been changed to your desktop resolution.", Resolution.X,Resolution.Y), "Attention");
                    Resolution.X = safeWidth;
                    Resolution.Y = safeHeight;
                    File.Delete(path);
                }
            }
            
        }

        public void Save()
        {
        
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Creed Arena\\" + fileName;
            // The folder is created by the constructor, which must have run on this machine before
            // Save.
            StreamWriter writer = new StreamWriter(path);
            writer.WriteLine(InvertY.ToString());
            writer.WriteLine(SoundVolume.ToString());
            writer.WriteLine(CrowdVolume.ToString());
            writer.WriteLine(MusicVolume.ToString());
            writer.WriteLine(NoMultiSample.ToString());
            writer.WriteLine(MouseSensitivity.ToString());
            writer.WriteLine(Bloom.ToString());
            writer.WriteLine(FullScreen.ToString());
            // Written with a dot separator to match the split in the constructor.
            writer.WriteLine(Resolution.X.ToString() + "." + Resolution.Y.ToString());
            writer.Close();
        }

        public void InitRes(List<Point> resolutions)
        {
            // A width of 0 means no resolution was loaded; the last entry of the list is taken, so
            // the list must not be empty.
            if (Resolution.X == 0)
                Resolution = resolutions[resolutions.Count - 1];
        }
    }
}
