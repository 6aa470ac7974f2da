/*
 * Parses a slash-separated file path into a SongData record. The last path segment's text before
 * its first dot gives the name and an optional artist, and the text after its last dot gives the
 * type. The id joins the words of that base name. If the last segment has no dot, the record has
 * only filePath set.
 */
using System;
using System.Linq;
using UnityEngine;

public class FileUtils
{
    public class SongData
    {
        public string name;

        public string artist;

        public string fileType;

        public string filePath;

        public string id;
    }

    public static SongData Convert(string pathFile)
    {
        if (string.IsNullOrEmpty(pathFile.Trim()))
        {
            return null;
        }
        SongData songData = new SongData();
        songData.filePath = pathFile;
        string fileName = pathFile.Split('/').LastOrDefault();
        if (fileName != null && fileName.Contains("."))
        {
            string baseName = fileName.Split('.').FirstOrDefault();
            baseName = baseName.Replace("_", "-").Trim();
            // For "Song_Title-Artist.mp3" the base becomes "Song-Title-Artist", so name is "Song"
            // and artist is "Artist"; the middle segments are dropped.
            if (baseName.Contains("-") && baseName.Split('-').Count() > 1)
            {
                string namePart = baseName.Split('-').FirstOrDefault();
                string artistPart = baseName.Split('-').LastOrDefault();
                songData.name = namePart.Trim();
                songData.artist = artistPart.Trim();
            }
            else
            {
                songData.name = baseName.Trim();
            }
            string extension = fileName.Split('.').LastOrDefault();
            songData.fileType = extension.Trim();
            // Hyphens are removed and the rest is split on spaces, so "My Song - Band" becomes id
            // "MySongBand".
            string[] words = baseName.Replace("-", "").Split(' ');
            if (words != null && words.Any())
            {
                foreach (string word in words)
                {
                    songData.id += word.Trim();
                }
            }
            else
            {
                songData.id = baseName.Replace(" ", "-").Trim();
            }
        }
        return songData;
    }
}
