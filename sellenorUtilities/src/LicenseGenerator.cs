/*
 * Derives license serial numbers from an id and an organisation name, and builds short trial ids
 * from today's date. A serial comes from five hash rounds over both inputs, each round with its
 * own constants and input order. GetSerialChars turns each round's result into six characters.
 * GenerateSerialNumber then picks 12 of the 30 characters and interleaves them with the id.
 * ReturnValue is a separate enum of three negative codes.
 */
using System;

namespace sellenor.Utilities
{
    public enum ReturnValue : int
    {
        TableExists = -1,
        ColumnExists = -2,
        IndexExists = -3
    }

    public class LicenseGenerator
    {
        /// <summary>
        /// The constructor is private, so the class is used only through its static methods.
        /// </summary>
        private LicenseGenerator()
        {
        }

        /// <summary>
        /// org is trimmed and upper-cased, so " ab " and "AB" give the same serial, while id is
        /// used as given. id must have at least five characters, or Substring throws.
        /// </summary>
        public static string GenerateSerialNumber(string id, string org)
        {
            long md, hash;
            string hashString;
            string md_a1 = org.Trim().ToUpper();


            md = 60450263;
            hash = 55437214;
            foreach (char c in md_a1)
            {
                // Each round is a rolling hash. It multiplies by a small factor, adds the
                // character code reduced by a small modulus, then reduces by md. Because hash
                // stays below md, the product stays far inside the range of long.
                hash = ((37 * hash) + (c % 101)) % md;
            }
            foreach (char c in id)
            {
                hash = ((59 * hash) + (c % 103)) % md;
            }
            // Each round adds six characters, so after the fifth round hashString holds 30.
            hashString = GetSerialChars(hash);

            md = 55907492;
            hash = 24048533;
            foreach (char c in id)
            {
                hash = ((37 * hash) + (c % 102)) % md;
            }
            foreach (char c in md_a1)
            {
                hash = ((23 * hash) + (c % 99)) % md;
            }
            hashString = hashString + GetSerialChars(hash);

            md = 45203924;
            hash = 45132445;
            foreach (char c in id)
            {
                hash = ((41 * hash) + (c % 106)) % md;
            }
            foreach (char c in md_a1)
            {
                hash = ((59 * hash) + (c % 105)) % md;
            }
            hashString = hashString + GetSerialChars(hash);

            md = 52002092;
            hash = 11389232;
            foreach (char c in id)
            {
                hash = ((59 * hash) + (c % 106)) % md;
            }
            foreach (char c in md_a1)
            {
                hash = ((23 * hash) + (c % 105)) % md;
            }
            hashString = hashString + GetSerialChars(hash);

            md = 33539085;
            hash = 33532545;
            foreach (char c in md_a1)
            {
                hash = ((41 * hash) + (c % 105)) % md;
            }
            foreach (char c in id)
            {
                hash = ((31 * hash) + (c % 106)) % md;
            }
            hashString = hashString + GetSerialChars(hash);

            char[] hChars = hashString.ToCharArray();

            // hChars has indices 0 to 29. The result is five picked characters, a dash, five more,
            // a dash, the first five id characters, a dash, the rest of the id, then two more
            // picked characters.
            String serialNumber = hChars[17] + "" + hChars[2] + "" + hChars[12]
                        + "" + hChars[5] + "" + hChars[24] + "-"
                        + hChars[22] + "" + hChars[15] + "" + hChars[9] + ""
                        + hChars[13] + "" + hChars[1] + "-"
                        + id.Substring(0, 5) + "-"
                        + id.Substring(5) + ""
                        + hChars[19] + "" + hChars[28];

            return serialNumber;
        }

        /// <summary>
        /// Returns "XDM" plus five encoded parts: the year offset, its overflow, the month, the day
        /// and the day's overflow. The year offset and the day are capped at 16, the largest code
        /// EncodeDigit maps, and the excess goes into the following part. Example: day 23 gives day
        /// 16 and dayLeft 7.
        /// </summary>
        public static string GetTrialId()
        {
            DateTime datum = DateTime.Today;

            int year = datum.Year - 2003;
            int yearLeft = 0;
            if (year > 16)
            {
                yearLeft = year - 16;
                year = 16;
            }

            int month = datum.Month;

            int day = datum.Day;
            int dayLeft = 0;
            if (day > 16)
            {
                dayLeft = day - 16;
                day = 16;
            }
            return "XDM" + EncodeDigit(year) + EncodeDigit(yearLeft) + EncodeDigit(month) + EncodeDigit(day) + EncodeDigit(dayLeft);
        }

        /// <summary>
        /// Reduces hash by six different moduli and then by 36, giving six codes. hash is never
        /// negative, because it starts positive and only non-negative terms are added. So each code
        /// lies in 0 to 35.
        /// </summary>
        private static string GetSerialChars(long hash)
        {
            long cid1, cid2, cid3, cid4, cid5, cid6;
            cid1 = hash % 1244 % 36;
            cid2 = (hash % 239) % 36;
            cid3 = (hash % 893852) % 36;
            cid4 = (hash % 424) % 36;
            cid5 = (hash % 32946) % 36;
            cid6 = (hash % 9383) % 36;

            return GetSerialChar(cid1) + GetSerialChar(cid2)
                    + GetSerialChar(cid3) + GetSerialChar(cid4)
                    + GetSerialChar(cid5) + GetSerialChar(cid6);
        }

        /// <summary>
        /// Several codes share a character, so a serial character does not identify a single code.
        /// </summary>
        private static string GetSerialChar(long code)
        {
            switch (code)
            {
                case (0):
                    return "H";
                case (1):
                    return "B";
                case (2):
                    return "4";
                case (3):
                    return "3";
                case (4):
                    return "T";
                case (5):
                    return "P";
                case (6):
                    return "4";
                case (7):
                    return "C";
                case (8):
                    return "6";
                case (9):
                    return "L";
                case (10):
                    return "A";
                case (11):
                    return "R";
                case (12):
                    return "8";
                case (13):
                    return "N";
                case (14):
                    return "U";
                case (15):
                    return "J";
                case (16):
                    return "D";
                case (17):
                    return "S";
                case (18):
                    return "9";
                case (19):
                    return "X";
                case (20):
                    return "6";
                case (21):
                    return "M";
                case (22):
                    return "Z";
                case (23):
                    return "Q";
                case (24):
                    return "F";
                case (25):
                    return "Y";
                case (26):
                    return "7";
                case (27):
                    return "K";
                case (28):
                    return "V";
                case (29):
                    return "5";
                case (30):
                    return "S";
                case (31):
                    return "E";
                case (32):
                    return "2";
                case (33):
                    return "E";
                case (34):
                    return "2";
                case (35):
                    return "7";
            }
            return "G";
        }

        /// <summary>
        /// Maps each value from 0 to 16 to one character, and any other value returns 'F', the same
        /// as 0. Month values 1 to 12 always fall inside the table.
        /// </summary>
        private static char EncodeDigit(int digit)
        {
            switch (digit)
            {
                case 0:
                    return 'F';
                case 1:
                    return 'D';
                case 2:
                    return 'X';
                case 3:
                    return 'C';
                case 4:
                    return 'G';
                case 5:
                    return 'Y';
                case 6:
                    return '9';
                case 7:
                    return 'J';
                case 8:
                    return '2';
                case 9:
                    return 'W';
                case 10:
                    return 'Q';
                case 11:
                    return 'B';
                case 12:
                    return 'E';
                case 13:
                    return 'Z';
                case 14:
                    return '8';
                case 15:
                    return '4';
                case 16:
                    return 'L';
            }
            return 'F';
        }
    }
}
