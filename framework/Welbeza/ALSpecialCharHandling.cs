using System;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// Escaping of the XML special characters (&amp; &lt; &gt; " ') in values that the code puts
    /// into XML text, XML attributes and XPath, and the way back.
    /// </summary>
    public partial class ALSpecialCharHandling
    {
        private static readonly string[,] Entities =
        {
            { "&", "&amp;" },
            { "<", "&lt;" },
            { ">", "&gt;" },
            { "\"", "&quot;" },
            { "'", "&apos;" }
        };

        /// <summary>
        /// Trims the value and escapes its XML special characters; null stays null.
        /// </summary>
        public static string TrimAndReplaceSpecialChars(string Value)
        {
            if (Value == null)
            {
                return null;
            }
            string escaped = Value.Trim();
            EncodeSpecialCharacters(ref escaped);
            return escaped;
        }

        /// <summary>
        /// Escapes the XML special characters of the value in place.
        /// </summary>
        public static void EncodeSpecialCharacters(ref string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            StringBuilder builder = new StringBuilder(Value);
            EncodeSpecialCharacters(ref builder);
            Value = builder.ToString();
        }

        /// <summary>
        /// Escapes the XML special characters of the builder's text in place.
        /// </summary>
        public static void EncodeSpecialCharacters(ref StringBuilder Value)
        {
            if (Value == null)
            {
                return;
            }
            // '&' first, so that the entities written after it are not escaped again.
            for (int i = 0; i < Entities.GetLength(0); i++)
            {
                Value.Replace(Entities[i, 0], Entities[i, 1]);
            }
        }

        /// <summary>
        /// Turns the escaped XML special characters of the value back into the characters, in place.
        /// </summary>
        public static void DecodeSpecialCharacters(ref string Value)
        {
            Value = DecodeSpecialCharacters(Value);
        }

        /// <summary>
        /// Returns the value with its escaped XML special characters turned back into the characters.
        /// </summary>
        public static string DecodeSpecialCharacters(string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return Value;
            }
            StringBuilder builder = new StringBuilder(Value);
            // '&amp;' last, so that "&amp;lt;" becomes "&lt;" and not "<".
            for (int i = Entities.GetLength(0) - 1; i >= 0; i--)
            {
                builder.Replace(Entities[i, 1], Entities[i, 0]);
            }
            return builder.ToString();
        }
    }
}
