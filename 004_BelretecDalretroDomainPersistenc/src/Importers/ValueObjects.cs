/*
 * Static helpers for importers: one guesses a file's text encoding from a leading byte-order mark,
 * and the other counts how often a character occurs in a string.
 */
using System;
using System.Text;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public static class ValueObjects
    {
        /// <summary>
        /// Reads up to five bytes and compares them with known byte-order marks; a file with no
        /// mark falls back to Encoding.Default. Bytes past the end of a short file stay zero.
        /// </summary>
        public static Encoding GetFileEncoding(string filePath)
        {
            Encoding enc = Encoding.Default;

            byte[] buffer = new byte[5];
            System.IO.FileStream file = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            file.Read(buffer, 0, 5);
            file.Close();

            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
                enc = Encoding.UTF8;
            else if (buffer[0] == 0xff && buffer[1] == 0xfe)
                enc = Encoding.Unicode;
            else if (buffer[0] == 0xfe && buffer[1] == 0xff)
                enc = Encoding.BigEndianUnicode;
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
                enc = Encoding.UTF32;
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
                enc = Encoding.UTF7;

            return enc;
        }

        public static int CountCharactersInText(string text, char character)
        {
            // Counts by removal: "a,b,c" with ',' gives 5 - 3 = 2.
            return text.Length - text.Replace(character.ToString(), "").Length;
        }
    }
}
