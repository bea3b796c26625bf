namespace selnovia.common.util
{
    /// <summary>
    /// Reads numbers out of character buffers.
    /// </summary>
    public static class TextUtil
    {
        /// <summary>
        /// Reads the number that starts at data[index] (an optional '-', digits, an optional '.'
        /// and decimals) up to the first other character or length, and returns it times
        /// 10^precision: decimals past the precision are dropped, missing ones count as 0. An
        /// index at or past length gives 0.
        /// </summary>
        public static int parseValueAsInt(char[] data, int length, int index, int precision)
        {
            if (index >= length)
            {
                return 0;
            }

            bool negative = data[index] == '-';
            if (negative)
            {
                index++;
            }

            int value = 0;
            int decimals = 0;
            bool inDecimals = false;
            for (; index < length; index++)
            {
                char c = data[index];
                if (c == '.' && !inDecimals)
                {
                    inDecimals = true;
                }
                else if (c < '0' || c > '9')
                {
                    break;
                }
                else if (!inDecimals || decimals < precision)
                {
                    value = value * 10 + (c - '0');
                    decimals += inDecimals ? 1 : 0;
                }
            }

            for (; decimals < precision; decimals++)
            {
                value *= 10;
            }

            return negative ? -value : value;
        }
    }
}
