/*
 * Holds the text tags of one audio file: title, artist, album, year and genre. All five are
 * strings, and the parameterless constructor leaves them null.
 */
namespace Cyleto.MvvM.Models
{
    public class AudioFileInformationModels
    {
        public AudioFileInformationModels()
        { 
        }

        /// <summary>
        /// Assigns the five tags in parameter order; Year stays a string, so no number check is
        /// made.
        /// </summary>
        public AudioFileInformationModels(string title, string artist, string album, string year, string genre)
        {
            Title = title;
            Artist = artist;
            Album = album;
            Year = year;
            Genre = genre;
        }

        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Year { get; set; }
        public string Genre { get; set; }
    }
}
