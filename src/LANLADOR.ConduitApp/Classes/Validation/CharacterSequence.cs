/*
 * One character order given as parallel rows, plus the run length that counts as unacceptable. A
 * position matches a character when any row holds that character there.
 */
using System.Collections.Generic;

namespace LANLADOR.ConduitApp.Classes.Validation
{
    public class CharacterSequence
    {
        private List<string> Forms;
        public int UnnacceptableCount;

        public CharacterSequence(List<string> forms, int unnacceptableCount)
        {
            Forms = forms;
            UnnacceptableCount = unnacceptableCount;
        }

        /// <summary>
        /// Length comes from the first row only, so every row must be at least that long or Matches
        /// throws IndexOutOfRangeException.
        /// </summary>
        public int Length
        {
            get
            {
                return Forms[0].Length;
            }
        }

        public int NumberOfSequences
        {
            get
            {
                return Forms.Count;
            }
        }

        public bool Matches(int index, char c)
        {
            foreach (string seq in Forms)
            {
                if (seq[index] == c)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
