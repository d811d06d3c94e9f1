/*
 * Rejects a string that holds a run of neighbouring positions, going up or down, in any of the
 * given CharacterSequence orders once the run reaches that sequence's UnnacceptableCount. Each
 * sequence is scanned on its own, keeping the last character's position and the current run's
 * direction.
 */
using System.Collections.Generic;
using System.Text;

namespace LANLADOR.ConduitApp.Classes.Validation
{
    public class SequenceChecker
    {
        private List<CharacterSequence> Sequences;

        public SequenceChecker(List<CharacterSequence> sequences)
        {
            Sequences = sequences;
        }

        public bool IsValid(string Value)
        {
            string modifiedValue = Value + "\uFFFF";
            StringBuilder currentSequence = new StringBuilder(modifiedValue.Length);
            foreach (CharacterSequence sequence in Sequences)
            {
                int sequenceLength = sequence.Length;
                int lastSequencer = 0;
                int lastIndex = -1;
                for (int i = 0; i < modifiedValue.Length; ++i)
                {
                    char c = modifiedValue[i];
                    int currentIndex = MatchesIndex(sequence, c);
                    // (currentIndex | lastIndex) is negative when either index is -1, which gives
                    // direction 0. Otherwise the direction is the step, so 'b' after 'a' is 1 and
                    // 'a' after 'b' is -1.
                    int currentSequencer = (currentIndex | lastIndex) < 0 ? 0 : currentIndex - lastIndex;
                    // A run is measured when the direction changes. For "abcde" with limit 5, the
                    // sentinel's direction 0 differs from 1 while five characters are held, so the
                    // method returns false.
                    if (currentSequencer != lastSequencer)
                    {
                        if (currentSequence.Length >= sequence.UnnacceptableCount)
                        {
                            return false;
                        }
                    }

                    if (currentSequencer == 1 || currentSequencer == -1)
                    {
                        if (currentSequencer != lastSequencer)
                        {
                            // On a new direction only the last character is kept, so it starts the
                            // new run: in "abcdcb" the run "abcd" ends and "dcb" begins.
                            currentSequence.Remove(0, currentSequence.Length - 1);
                            lastSequencer = currentSequencer;
                        }
                    }
                    else
                    {
                        currentSequence.Clear();
                        lastSequencer = 0;
                    }

                    currentSequence.Append(c);
                    lastIndex = currentIndex;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first position where any row holds c, or -1 if none does.
        /// </summary>
        private int MatchesIndex(CharacterSequence sequence, char c)
        {
            for (int i = 0; i < sequence.Length; ++i)
            {
                if (sequence.Matches(i, c))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
