using System;
using System.Collections.Generic;
using System.Threading;

namespace WSJT_X_HrdLogLookup
{
    /// <summary>
    /// Sends a text as International Morse code to the speaker, at a fixed tone and speed.
    /// </summary>
    class MorseConverter
    {
        private const int toneFrequency = 700;
        // One unit in milliseconds, which is 20 words per minute.
        private const int unit = 60;

        private static readonly Dictionary<char, string> morseCode = new Dictionary<char, string>
        {
            { 'A', ".-" }, { 'B', "-..." }, { 'C', "-.-." }, { 'D', "-.." }, { 'E', "." }, { 'F', "..-." },
            { 'G', "--." }, { 'H', "...." }, { 'I', ".." }, { 'J', ".---" }, { 'K', "-.-" }, { 'L', ".-.." },
            { 'M', "--" }, { 'N', "-." }, { 'O', "---" }, { 'P', ".--." }, { 'Q', "--.-" }, { 'R', ".-." },
            { 'S', "..." }, { 'T', "-" }, { 'U', "..-" }, { 'V', "...-" }, { 'W', ".--" }, { 'X', "-..-" },
            { 'Y', "-.--" }, { 'Z', "--.." },
            { '0', "-----" }, { '1', ".----" }, { '2', "..---" }, { '3', "...--" }, { '4', "....-" },
            { '5', "....." }, { '6', "-...." }, { '7', "--..." }, { '8', "---.." }, { '9', "----." },
            { '/', "-..-." }, { '?', "..--.." }, { '.', ".-.-.-" }, { ',', "--..--" }, { '=', "-...-" }
        };

        /// <summary>
        /// A dot is one unit, a dash three, with one unit between the parts of a letter, three
        /// between letters and seven between words. Characters without a code are left out. When
        /// the text has been sent, the new-country alert is free again.
        /// </summary>
        public void sendCWtoSpeaker(string text)
        {
            // Silence before the next letter: none before the first, then three or seven units.
            int gap = 0;
            foreach (char letter in text.ToUpper())
            {
                string code;
                if (letter == ' ')
                {
                    if (gap > 0)
                        gap = 7 * unit;
                    continue;
                }
                if (!morseCode.TryGetValue(letter, out code))
                    continue;
                Thread.Sleep(gap);
                for (int i = 0; i < code.Length; i++)
                {
                    if (i > 0)
                        Thread.Sleep(unit);
                    Console.Beep(toneFrequency, code[i] == '.' ? unit : 3 * unit);
                }
                gap = 3 * unit;
            }
            MainWindow.AudioAlertOnNewCountryActive = false;
        }
    }
}
