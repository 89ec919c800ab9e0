using System.IO;
using EZCommon;
using Xunit;

namespace GalvaRix.Tests
{
    public class DigitsTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public DigitsTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        [Fact]
        public void DigitsRoundTrip()
        {
            string sCode = _Db.Run("digits", "method=EncryptDigits", "Text=12345", "Salt=7").Trim();
            Assert.Equal("7J2LM", sCode);
            Assert.Equal("12345", _Db.Run("digits", "method=DecryptDigits", "Code=" + sCode, "Salt=7").Trim());
            string sSoft = _Db.Run("digits", "method=SoftlyEncryptDigits", "Text=907", "Salt=12").Trim();
            Assert.Equal("907", _Db.Run("digits", "method=SoftlyDecryptDigits", "Code=" + sSoft, "Salt=12").Trim());
        }

        [Fact]
        public void ForeignCharacterOrNegativeSaltDecryptsToNothing()
        {
            Assert.Equal("", _Db.Run("digits", "method=DecryptDigits", "Code=7J?", "Salt=7").Trim());
            Assert.Equal("", _Db.Run("digits", "method=EncryptDigits", "Text=12", "Salt=-1").Trim());
        }

        [Fact]
        public void UnknownCommandOrMalformedParameterExitsWithUsage()
        {
            StringWriter Err = new StringWriter();
            BCDBInterface DBInterface = new BCDBInterface(_Db.sConnectionString);
            Assert.Equal(2, Program.Run(DBInterface, new[] { "nothing" }, new StringWriter(), Err));
            Assert.Equal(2, Program.Run(DBInterface, new[] { "digits", "method=EncryptDigits", "Text=1", "Salt=x" }, new StringWriter(), Err));
            Assert.StartsWith("usage:", Err.ToString());
        }
    }
}
