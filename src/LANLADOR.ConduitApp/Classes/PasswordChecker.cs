/*
 * Checks a password in stages. It needs at least three of four character classes and 6 to 16
 * characters with no spaces. No character may repeat four times in a row. Last, SequenceChecker
 * rejects runs along the listed character orders.
 */
using LANLADOR.ConduitApp.Classes.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LANLADOR.ConduitApp.Classes
{
    public static class PasswordChecker
    {
        private const int PASSWORD_MIN_LENGTH = 6;
        private const int PASSWORD_MAX_LENGTH = 16;

        /// <summary>
        /// Each entry lists parallel rows whose characters at the same position count as the same
        /// step, with the run length that gets rejected. The letter rows make "abcDE" a rejected
        /// run of five, and the digit row rejects "123".
        /// </summary>
        private static List<CharacterSequence> Sequences = new List<CharacterSequence>
        {
            new CharacterSequence(new List<string>
            {
                "abcdefghijklmnopqrstuvwxyz",
                "ABCDEFGHIJKLMNOPQRSTUVWXYZ"
            }, 5),
            new CharacterSequence(new List<string>
            {
                "`1234567890-=",
                "~!@#" + '\u0024' + "%^&*()_+",
                "" + '\u0000' + "¡™£¢∞§¶•ªº–≠",
                "`⁄€‹›ﬁﬂ‡°·‚—±"
            }, 5),
            new CharacterSequence(new List<string>()
            {
                "qwertyuiop[]\\",
                "QWERTYUIOP{}|",
                "œ∑" + '\u0000' + "®†¥" + '\u0000' + '\u0000' + "øπ“‘«",
                "Œ„´‰ˇÁ¨ˆØ∏”’»"
            }, 5),
            new CharacterSequence(new List<string>()
            {
                "asdfghjkl;'",
                "ASDFGHJKL:\"",
                "åß∂ƒ©˙∆" + '\u02DA' + "¬…æ",
                "ÅÍÎÏ˝ÓÔ" + '\uF8FF' + "ÒÚÆ"
            }, 5),
            new CharacterSequence(new List<string>()
            {
                "zxcvbnm,./",
                "ZXCVBNM<>?",
                "Ω≈ç√∫" + '\u0000' + "µ≤≥÷",
                "¸˛Ç◊ı˜Â¯˘¿"
            }, 5),
            new CharacterSequence(new List<string>{ "0123456789" }, 3)
        };

        public static bool IsPasswordValid(string Password)
        {
            int complexity = 0;
            // Each class present adds one, so "abcd12" scores 2 (lowercase and digits) and is
            // rejected below. A null password throws here.
            complexity += Password.Count(char.IsLower) < 1 ? 0 : 1;
            complexity += Password.Count(char.IsUpper) < 1 ? 0 : 1;
            complexity += Password.Count(char.IsNumber) < 1 ? 0 : 1;
            complexity += Password.Count(c => !char.IsLetterOrDigit(c)) < 1 ? 0 : 1;

            if (Password.Length <= 0 || complexity < 3 || Password.Contains(' ') ||
                Password.Length < PASSWORD_MIN_LENGTH || Password.Length > PASSWORD_MAX_LENGTH)
                return false;
            
            // The pattern matches a character followed by three or more copies of itself, so
            // "aaaa" fails and "aaa" passes.
            if (Regex.Match(Password, @"(.)\1{3,}").Success)
                return false;

            SequenceChecker checker = new SequenceChecker(Sequences);
            return checker.IsValid(Password);
        }
    }
}
