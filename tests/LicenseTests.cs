/*
 * Generates serial numbers for an organisation name and checks that the verifier accepts them,
 * reads back the id, and tells trial serials from ordinary ones.
 */
using sellenor.License;
using sellenor.Utilities;
using Xunit;

namespace sellenor.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void SerialVerifiesAgainstItsOrganisationInAnyCaseAndSpacingOnly()
        {
            string serial = LicenseGenerator.GenerateSerialNumber("12345678", "Omsorg AB");

            // After two five-character groups, the eight-digit id appears split 5 and 3, followed
            // by two more characters.
            Assert.Matches("^.{5}-.{5}-12345-678..$", serial);
            Assert.True(LicenseVerifier.VerifySerialNumber(serial, "  omsorg ab "));
            Assert.False(LicenseVerifier.VerifySerialNumber(serial, "Omsorg HB"));
            Assert.Equal("12345678", LicenseVerifier.GetSerialId(serial));
            Assert.False(LicenseVerifier.IsTrialSerial(serial));
            // A serial that is not a trial still reports one remaining day.
            Assert.Equal(1, LicenseVerifier.GetRemainingTrialDays(serial));
        }

        [Fact]
        public void TrialSerialOfTodayHasFourteenDaysLeft()
        {
            string serial = LicenseGenerator.GenerateSerialNumber(LicenseGenerator.GetTrialId(), "Omsorg AB");

            Assert.True(LicenseVerifier.VerifySerialNumber(serial, "Omsorg AB"));
            Assert.True(LicenseVerifier.IsTrialSerial(serial));
            Assert.Equal(14, LicenseVerifier.GetRemainingTrialDays(serial));
        }
    }
}
