/*
 * Checks the two Security checks the server relies on: SameToken compares a sent pairing code with
 * the expected one, and CheckOrigin sorts an Origin header into None, Allowed or Refused against a
 * list.
 */
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void SameTokenIgnoresCaseAndSurroundingSpaceButNothingElse()
        {
            // Case and surrounding spaces are ignored, but one changed or missing character fails,
            // null fails, and two blanks never match.
            Assert.True(Security.SameToken(" ab12cd34 ", "AB12CD34"));
            Assert.False(Security.SameToken("AB12CD35", "AB12CD34"));
            Assert.False(Security.SameToken("AB12CD3", "AB12CD34"));
            Assert.False(Security.SameToken(null, "AB12CD34"));
            Assert.False(Security.SameToken("", " "));
        }

        [Fact]
        public void CheckOriginSaysNoneAllowedOrRefused()
        {
            var allowed = new[] { "http://localhost:3111" };
            // A null or blank origin counts as none sent, a match ignores case, and with a null
            // list any origin is refused.
            Assert.Equal(OriginVerdict.None, Security.CheckOrigin(null, allowed));
            Assert.Equal(OriginVerdict.None, Security.CheckOrigin("  ", allowed));
            Assert.Equal(OriginVerdict.Allowed, Security.CheckOrigin("HTTP://LOCALHOST:3111", allowed));
            Assert.Equal(OriginVerdict.Refused, Security.CheckOrigin("http://evil.example", allowed));
            Assert.Equal(OriginVerdict.Refused, Security.CheckOrigin("http://localhost:3111", null));
        }
    }
}
