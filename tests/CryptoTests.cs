/*
 * Pins down the verify-code, encryption and MD5 helpers against known values and against each
 * other.
 */
using System;
using SecrectCore;
using Xunit;

public class CryptoTests
{
    [Fact]
    public void verifyCodeJoinsTailsOfBothHashes()
    {
        string code = SimpleAuthenticator.createVerifyCode("key", "2026121301");

        // Each MD5 hex string has 32 characters, so Substring(29) keeps the last 3; the code is 6
        // characters, built from key+time+time and time+key+time.
        Assert.Equal(StringCrypto.GetHashString("key20261213012026121301").Substring(29)
            + StringCrypto.GetHashString("2026121301key2026121301").Substring(29), code);
        Assert.True(SimpleAuthenticator.verify("key", "2026121301", code));
        // Moving the time by one hour or changing the key must both make the code fail.
        Assert.False(SimpleAuthenticator.verify("key", "2026121302", code));
        Assert.False(SimpleAuthenticator.verify("other", "2026121301", code));
    }

    [Fact]
    public void verifiesAgainstCurrentTime()
    {
        DateTime now = DateTime.Now;
        // Same date with the hour moved 12 ahead modulo 24, so for example hour 9 becomes 21.
        string halfDayAway = now.ToString("yyyyMMdd") + ((now.Hour + 12) % 24).ToString("00");
        // The two-argument verify checks against the current hour.
        bool ok = SimpleAuthenticator.verify("key", SimpleAuthenticator.createVerifyCode("key", now.ToString("yyyyMMddHH")));
        bool reused = SimpleAuthenticator.verify("key", SimpleAuthenticator.createVerifyCode("key", halfDayAway));

        // If the clock moved into a new hour during the test, the check is skipped so the test
        // does not fail at random.
        Assert.True((ok && !reused) || now.Hour != DateTime.Now.Hour);
    }

    [Fact]
    public void encryptsAndDecryptsWithKeyAndDefaultKey()
    {
        string cipher = SimpleAuthenticator.Encrypt("hello world", "secret");

        Assert.NotEqual("hello world", cipher);
        Assert.Equal("hello world", SimpleAuthenticator.Decrypt(cipher, "secret"));
        // The one-argument Encrypt uses API_ENCRYPTION_KEY, and the same input gives the same
        // output.
        Assert.Equal(SimpleAuthenticator.Encrypt("text", SimpleAuthenticator.API_ENCRYPTION_KEY), SimpleAuthenticator.Encrypt("text"));
        Assert.Equal("text", SimpleAuthenticator.Decrypt(SimpleAuthenticator.Encrypt("text")));
    }

    [Fact]
    public void hashesToUppercaseMd5Hex()
    {
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", StringCrypto.GetHashString("abc"));
        // GetHash returns the raw 16 bytes that GetHashString writes as uppercase hex.
        Assert.Equal(Convert.FromHexString("900150983CD24FB0D6963F7D28E17F72"), StringCrypto.GetHash("abc"));
    }
}
