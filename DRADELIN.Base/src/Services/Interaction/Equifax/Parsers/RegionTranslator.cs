/*
 * Converts a region code given as text or as an integer into another region code through a fixed
 * lookup table. The string overload checks and parses the input, hands the number to the integer
 * overload, and pads the result to two digits. Callers therefore get "00" for null, unparsable or
 * unmapped input. The class holds no state, so the methods can be called in any order.
 */
namespace DRADELIN.Base.Services.Interaction.Equifax.Parsers
{
    public class RegionTranslator
    {
        /// <summary>
        /// Null, non-numeric or out-of-int-range text returns "00" without reaching the table. For
        /// example, "abc" and "99999999999" both fail TryParse and yield "00".
        /// </summary>
        public string TranslateKladrToEquifaxRegion(string region)
        {
            if (region == null)
                return "00";
            
            int regionCode;
            
            // int.TryParse with default settings accepts surrounding whitespace and a leading
            // sign. So " 7" parses to 7 and maps to "83", while "-5" parses but misses every case
            // and becomes "00".
            if (!int.TryParse(region, out regionCode))
                return "00";

            // The "00" format pads single-digit results, so "22" maps to 1 and comes back as "01".
            // No mapped value exceeds 99, so the string is two characters for any input that
            // reaches the table.
            return TranslateKladrToEquifaxRegion(regionCode)
                .ToString("00");
        }

        /// <summary>
        /// Codes 0, 90 and 93 to 98 map to 0 explicitly, the same value returned for codes without
        /// a case, so a zero result cannot tell those apart.
        /// </summary>
        public int TranslateKladrToEquifaxRegion(int regionCode)
        {
            // The table is not one-to-one, so it cannot be inverted: 24, 84 and 88 all give 4; 75
            // and 80 give 76; 72, 86 and 89 give 71.
            switch (regionCode)
            {
                case 0:
                    return 0;
                case 1:
                    return 79;
                case 2:
                    return 80;
                case 3:
                    return 81;
                case 4:
                    return 84;
                case 5:
                    return 82;
                case 6:
                    return 26;
                case 7:
                    return 83;
                case 8:
                    return 85;
                case 9:
                    return 91;
                case 10:
                    return 86;
                case 11:
                    return 87;
                case 12:
                    return 88;
                case 13:
                    return 89;
                case 14:
                    return 98;
                case 15:
                    return 90;
                case 16:
                    return 92;
                case 17:
                    return 93;
                case 18:
                    return 94;
                case 19:
                    return 95;
                case 20:
                    return 96;
                case 21:
                    return 97;
                case 22:
                    return 1;
                case 23:
                    return 3;
                case 24:
                    return 4;
                case 25:
                    return 5;
                case 26:
                    return 7;
                case 27:
                    return 8;
                case 28:
                    return 10;
                case 29:
                    return 11;
                case 30:
                    return 12;
                case 31:
                    return 14;
                case 32:
                    return 15;
                case 33:
                    return 17;
                case 34:
                    return 18;
                case 35:
                    return 19;
                case 36:
                    return 20;
                case 37:
                    return 24;
                case 38:
                    return 25;
                case 39:
                    return 27;
                case 40:
                    return 29;
                case 41:
                    return 30;
                case 42:
                    return 32;
                case 43:
                    return 33;
                case 44:
                    return 34;
                case 45:
                    return 37;
                case 46:
                    return 38;
                case 47:
                    return 41;
                case 48:
                    return 42;
                case 49:
                    return 44;
                case 50:
                    return 46;
                case 51:
                    return 47;
                case 52:
                    return 22;
                case 53:
                    return 49;
                case 54:
                    return 50;
                case 55:
                    return 52;
                case 56:
                    return 53;
                case 57:
                    return 54;
                case 58:
                    return 56;
                case 59:
                    return 57;
                case 60:
                    return 58;
                case 61:
                    return 60;
                case 62:
                    return 61;
                case 63:
                    return 36;
                case 64:
                    return 63;
                case 65:
                    return 64;
                case 66:
                    return 65;
                case 67:
                    return 66;
                case 68:
                    return 68;
                case 69:
                    return 28;
                case 70:
                    return 69;
                case 71:
                    return 70;
                case 72:
                    return 71;
                case 73:
                    return 73;
                case 74:
                    return 75;
                case 75:
                    return 76;
                case 76:
                    return 78;
                case 77:
                    return 45;
                case 78:
                    return 40;
                case 79:
                    return 99;
                case 80:
                    return 76;
                case 81:
                    return 57;
                case 82:
                    return 30;
                case 83:
                    return 11;
                case 84:
                    return 4;
                case 85:
                    return 25;
                case 86:
                    return 71;
                case 87:
                    return 77;
                case 88:
                    return 4;
                case 89:
                    return 71;
                case 90:
                    return 0;
                case 91:
                    return 35;
                case 92:
                    return 67;
                case 93:
                    return 0;
                case 94:
                    return 0;
                case 95:
                    return 0;
                case 96:
                    return 0;
                case 97:
                    return 0;
                case 98:
                    return 0;
                case 99:
                    return 55;
            }

            // Reached for negative codes and codes above 99; for example, 100 returns 0 and the
            // string overload formats it as "00".
            return 0;
        }
    }
}
