/*
 * Checks serial numbers against a user name and reads trial state from them. GetSerialId cuts an
 * identifier out of a serial. VerifySerialNumber hashes that identifier with the name into five
 * six-character blocks, rebuilds the whole expected serial and compares it with the given one. The
 * trial helpers read a date encoded after an "XDM" prefix in the identifier. IsTrialLicense
 * combines these using two values stored under a per-application, per-version key in the current
 * user's registry hive.
 */
namespace sellenor.License {
	using System;

	using Microsoft.Win32;

	public class LicenseVerifier {
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private LicenseVerifier() {
		}

		/// <summary>
		/// Takes the five characters at index 12 plus everything from index 18 except the last two
		/// characters; for a 29-character serial that is indices 12–16 and 18–26, 14 characters in
		/// all. Serials shorter than 23 characters get a fixed placeholder, and a null serial
		/// throws.
		/// </summary>
		public static string GetSerialId(string command) {
			string strSerial = command;

			if (strSerial.Length >= 23) {
				return (strSerial.Substring(12, 5) + strSerial.Substring(18, strSerial.Length - 20));
			}

			return "xxxxxxxx";
		}

		public static bool VerifySerialNumber(string command, string parameter) {
			string strSerial = command;
			string strName = parameter;

			long MOD1;
			long MOD2;
			string strSerialId = GetSerialId(strSerial);
			// Trimming and upper-casing makes case and surrounding spaces irrelevant to the
			// result.
			string strMyName = strName.Trim().ToUpper();

			// Each pass folds characters into MOD2 and keeps it below MOD1, so MOD2 stays
			// non-negative and under about 61 million; times a multiplier of at most 59 it stays
			// well inside long range.
			MOD1 = 60450263;
			MOD2 = 55437214;

			foreach (char c in strMyName) {
				MOD2 = (37 * MOD2 + ((int)c % 101)) % MOD1;
			}

			foreach (char c in strSerialId) {
				MOD2 = (59 * MOD2 + ((int)c % 103)) % MOD1;
			}

			string strCompareString1 = GetSerialChars(MOD2);

			MOD1 = 55907492;
			MOD2 = 24048533;
			
			foreach (char c in strSerialId) {
				MOD2 = (37 * MOD2 + ((int)c % 102)) % MOD1;
			}

			foreach (char c in strMyName) {
				MOD2 = (23 * MOD2 + ((int)c % 99)) % MOD1;
			}

			string strCompareString2 = GetSerialChars(MOD2);

			MOD1 = 45203924;
			MOD2 = 45132445;
			
			foreach (char c in strSerialId) {
				MOD2 = (41 * MOD2 + ((int)c % 106)) % MOD1;
			}

			foreach (char c in strMyName) {
				MOD2 = (59 * MOD2 + ((int)c % 105)) % MOD1;
			}

			string strCompareString3 = GetSerialChars(MOD2);

			MOD1 = 52002092;
			MOD2 = 11389232;
			
			foreach (char c in strSerialId) {
				MOD2 = (59 * MOD2 + ((int)c % 106)) % MOD1;
			}

			foreach (char c in strMyName) {
				MOD2 = (23 * MOD2 + ((int)c % 105)) % MOD1;
			}

			string strCompareString4 = GetSerialChars(MOD2);

			MOD1 = 33539085;
			MOD2 = 33532545;
			
			foreach (char c in strMyName) {
				MOD2 = (41 * MOD2 + ((int)c % 105)) % MOD1;
			}

			foreach (char c in strSerialId) {
				MOD2 = (31 * MOD2 + ((int)c % 106)) % MOD1;
			}

			string strCompareString5 = GetSerialChars(MOD2);

			// Five six-character blocks give 30 characters, so every index 0–29 picked below
			// exists.
			string strCompareString = strCompareString1 + strCompareString2 + strCompareString3 + strCompareString4 + strCompareString5;
			char[] charCompareString = strCompareString.ToCharArray();
			// The identifier lands at indices 12–16 and from 18 on, exactly where GetSerialId
			// reads it, and two picked characters follow it; a valid serial is therefore 15
			// characters longer than its identifier.
			string strCompearResult = charCompareString[17] + ""
				+ charCompareString[2] + ""
				+ charCompareString[12] + ""
				+ charCompareString[5] + ""
				+ charCompareString[24] + ""
				+ "-"
				+ charCompareString[22] + ""
				+ charCompareString[15] + ""
				+ charCompareString[9] + ""
				+ charCompareString[13] + ""
				+ charCompareString[1] + ""
				+ "-"
				+ strSerialId.Substring(0, 5)
				+ "-"
				+ strSerialId.Substring(5)
				+ charCompareString[19] + ""
				+ charCompareString[28] + "";
			// The comparison is exact and case-sensitive against the untrimmed serial.
			return strCompearResult == strSerial;
		}

		public static bool IsTrialSerial(string command) {
			string strSerial = command;
			return GetSerialId(strSerial).StartsWith("XDM");
		}

		public static long GetRemainingTrialDays(string command) {
			string strSerial = command;
			// The two characters after the prefix are summed as years added to a fixed base year,
			// the next is the month and the last two are summed as the day. An identifier shorter
			// than eight characters throws, as does a decoded month of 0 or an impossible day.
			if (GetSerialId(strSerial).StartsWith("XDM")) {
				char[] chars = GetSerialId(strSerial).Substring(3).ToCharArray();
				DateTime dateSerialCreate = new DateTime(2003 + DecodeDigit(chars[0]) + DecodeDigit(chars[1]),
					DecodeDigit(chars[2]), DecodeDigit(chars[3]) + DecodeDigit(chars[4]));
				DateTime dateSerialExpires = dateSerialCreate.AddDays(14);
				
				// Whole days until the 14-day trial ends; negative once it has passed.
				TimeSpan ts = dateSerialExpires.Subtract(DateTime.Today);
				return ts.Days;
			} else {
				return 1;
			}
		}

		public static bool IsTrialLicense() {
			// CreateSubKey opens each level or creates it, so on first use the values are absent
			// and the method returns true.
			RegistryKey regLicenseKey = Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("Raltalin").CreateSubKey(sellenor.Utilities.SettingsTool.GetApplicationName()).CreateSubKey(sellenor.Utilities.SettingsTool.GetMainVersion());
			string strRegName = (string)regLicenseKey.GetValue("sn");
			string strRegSerial = (string)regLicenseKey.GetValue("org");
			// The "sn" value is passed as the serial and "org" as the name; a non-string value
			// makes the casts above throw.
			if (strRegName == null || strRegSerial == null || !LicenseVerifier.VerifySerialNumber(strRegName, strRegSerial) || LicenseVerifier.IsTrialSerial(strRegName)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each key is a different residue reduced mod 36, giving an index 0–35, so the result is
		/// six characters for non-negative input.
		/// </summary>
		private static string GetSerialChars(long data) {
			// Determine 6 keys
			long key1 = data % 1244 % 36;
			long key2 = data % 239 % 36;
			long key3 = data % 893852 % 36;
			long key4 = data % 424 % 36;
			long key5 = data % 32946 % 36;
			long key6 = data % 9383 % 36;
			return GetSerialChar(key1) + GetSerialChar(key2) + GetSerialChar(key3) + GetSerialChar(key4)
				+ GetSerialChar(key5) + GetSerialChar(key6);
		}

		private static string GetSerialChar(long data) {
			switch ((int)data) {
				case 0: return "H";
				case 1: return "B";
				case 2: return "4";
				case 3: return "3";
				case 4: return "T";
				case 5: return "P";
				case 6: return "4";
				case 7: return "C";
				case 8: return "6";
				case 9: return "L";
				case 10: return "A";
				case 11: return "R";
				case 12: return "8";
				case 13: return "N";
				case 14: return "U";
				case 15: return "J";
				case 16: return "D";
				case 17: return "S";
				case 18: return "9";
				case 19: return "X";
				case 20: return "6";
				case 21: return "M";
				case 22: return "Z";
				case 23: return "Q";
				case 24: return "F";
				case 25: return "Y";
				case 26: return "7";
				case 27: return "K";
				case 28: return "V";
				case 29: return "5";
				case 30: return "S";
				case 31: return "E";
				case 32: return "2";
				case 33: return "E";
				case 34: return "2";
				case 35: return "7";
				default: return "G";
			}
		}

		/// <summary>
		/// Unlisted characters map to 0, like 'F'.
		/// </summary>
		private static int DecodeDigit(char data) {
			switch (data) {
				case 'F' : return 0;
				case 'D' : return 1;
				case 'X' : return 2;
				case 'C' : return 3;
				case 'G' : return 4;
				case 'Y' : return 5;
				case '9' : return 6;
				case 'J' : return 7;
				case '2' : return 8;
				case 'W' : return 9;
				case 'Q' : return 10;
				case 'B' : return 11;
				case 'E' : return 12;
				case 'Z' : return 13;
				case '8' : return 14;
				case '4' : return 15;
				case 'L' : return 16;
				default : return 0;
			}
		}
	}
}
