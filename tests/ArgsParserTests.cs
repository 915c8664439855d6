/*
 * Checks ArgsParser.Parse in two ways: one call passes every option and reads each back from the
 * YMInput, and the others pass malformed arguments and expect null.
 */
using Xunit;

namespace WifiSync.Tests
{
    public class ArgsParserTests
    {
        [Fact]
        public void ParseFillsEveryOption()
        {
            YMInput ym = new ArgsParser().Parse(new[]{
                "/usb", "/d", "cards.db", "/x", "10", "/y", "-3", "/c", "conf", "/csv", "out.csv",
                "/f", "sync", "/p", "secret", "/gmail", "/ca"});

            Assert.Equal("cards.db", ym.DatabasePath);
            Assert.Equal(10, ym.X);
            Assert.Equal(-3, ym.Y);
            Assert.Equal("conf", ym.SettingDir);
            Assert.Equal("out.csv", ym.CSV);
            Assert.Equal("sync", ym.Function);
            // The expected password is the default YMInput password with the given text appended,
            // so the test holds whatever that default is.
            Assert.Equal(new YMInput().Password + "secret", ym.Password);
            Assert.True(ym.USB);
            Assert.True(ym.Gmail);
            Assert.True(ym.ChangeAccount);
        }

        [Fact]
        public void ParseRejectsBareValueAndNonIntegerPosition()
        {
            ArgsParser parser = new ArgsParser();
            // A value before any switch fails the whole parse, even though a valid /d follows.
            Assert.Null(parser.Parse(new[]{"cards.db", "/d", "a.db"}));
            // Positions must parse as integers, so a word or a decimal gives null.
            Assert.Null(parser.Parse(new[]{"/x", "ten"}));
            Assert.Null(parser.Parse(new[]{"/y", "1.5"}));
        }
    }
}
