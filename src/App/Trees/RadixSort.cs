namespace App.Trees
{
   public static class RadixSort
        {
            /// <summary>
            /// Sorts an array with a 4-byte "element" using the Radix Sort.
            /// </summary>
            /// <param name="values">The array to sort.</param>
            public static void SortInt32(int[] values)
            {
                // Least-significant-byte radix sort in four stable counting passes, sorting the
                // caller's array in place. An empty array passes straight through, and a null one
                // throws on Length.
                int length = values.Length; // Length of input array.
                int[] input = values; // Array to be sorted.
                // Scratch buffer of the same length. The two arrays trade roles every pass.
                int[] output = new int[length]; // Output array.
                int[] counts = new int[256];
                // Radix sort 4-byte integers.
                // The ints byte-lengh is the maximum value of the loop. 
                for (int shift = 0; shift < 4 * 8; shift += 8)
                {
                    // Reset count array to zero for each field.
                    for (int i = 0; i < 256; i++)
                    {
                        // counts is reused across passes, so totals left over from the previous
                        // byte would shift every position.
                        counts[i] = 0;
                    }
                    // Swap a and b for alternating sorts.
                    int[] swap = input;
                    // After the swap, output holds the data from the last pass and input receives
                    // this one. With four passes the final write lands in values, so the pass
                    // count must stay even.
                    input = output;
                    output = swap;
                    // At shift 24 this is 0xFF000000, a negative int. The cast to uint below makes
                    // the shift logical, so the index stays in 0..255.
                    int mask = 255 << shift; // Get an 8 bit mask.
                    // The top byte holds the sign, so it is flipped to put
                    // negative values first.
                    int signFlip = shift == 24 ? 128 : 0;
                    // Counting Sort
                    // Generate histogram of 8-bit fields.
                    for (int i = 0; i < length; i++)
                    {
                        // Bit mask out the 8-bit field of interest and then
                        // shift the field back into the ones position to use
                        // as an index into the occurances array. 
                        counts[(int)((uint)(output[i] & mask) >> shift) ^ signFlip] += 1;
                    }
                    // Add all previous occurances to make the
                    // occurance array a cumulative sum.
                    for (int i = 1; i < 256; i++)
                    {
                        // After this, counts[d] is the number of values whose digit is at most d,
                        // which is one past the last slot for digit d.
                        counts[i] = counts[i] + counts[i - 1];
                    }
                    // Spit the elements to their correct place in the output
                    // array.
                    for (int i = length - 1; i >= 0; i--)
                    {
                        // Walking backwards and pre-decrementing fills each digit's slots from the
                        // end. This keeps equal digits in their previous order, and the later
                        // passes rely on that stability.
                        int value = output[i];
                        // Example at the top byte: -1 has 0xFF, flipped to 127, and 1 has 0x00,
                        // flipped to 128, so -1 lands first.
                        int position = --counts[(int)((uint)(value & mask) >> shift) ^ signFlip];
                        input[position] = value;
                    }
                }
            }

            /// <summary>
            /// Sorts an array with a 4-byte "element" using the Radix Sort.
            /// </summary>
            /// <param name="values">The array to sort.</param>
            public static void SortUInt32(uint[] values)
            {
                // Same four-pass scheme as SortInt32 but without the sign flip, because unsigned
                // values already order by their raw top byte.
                int length = values.Length; // Length of input array.
                uint[] input = values; // Array to be sorted.
                uint[] output = new uint[length]; // Output array.
                uint[] counts = new uint[256];
                // Radix sort 4-byte unsigned integers.
                // The ints byte-lengh is the maximum value of the loop. 
                for (int shift = 0; shift < 4 * 8; shift += 8)
                {
                    // Reset count array to zero for each field.
                    for (int i = 0; i < 256; i++)
                    {
                        counts[i] = 0;
                    }
                    // Swap a and b for alternating sorts.
                    uint[] swap = input;
                    input = output;
                    output = swap;
                    // uint & int widens to long. The sign-extended mask at shift 24 does no harm,
                    // since the uint operand has no high bits, and the digit stays in 0..255.
                    int mask = 255 << shift; // Get an 8 bit mask.
                    // Counting Sort
                    // Generate histogram of 8-bit fields.
                    for (int i = 0; i < length; i++)
                    {
                        // Bit mask out the 8-bit field of interest and then
                        // shift the field back into the ones position to use
                        // as an index into the occurances array. 
                        counts[(output[i] & mask) >> shift] += 1;
                    }
                    // Add all previous occurances to make the
                    // occurance array a cumulative sum.
                    for (int i = 1; i < 256; i++)
                    {
                        counts[i] = counts[i] + counts[i - 1];
                    }
                    // Spit the elements to their correct place in the output
                    // array.
                    for (int i = length - 1; i >= 0; i--)
                    {
                        uint value = output[i];
                        // This never goes below zero, because the digit of value was counted and
                        // its total is at least one here.
                        uint position = --counts[(value & mask) >> shift];
                        input[position] = value;
                    }
                }
            }
        }
}
