/*
 * Checks TokenV2's fixed-width content layout, signing, and the export/decrypt round trip.
 */
using System;
using SecrectCore;
using Xunit;

public class TokenV2Tests
{
    [Fact]
    public void fieldsStandInFixedSlots()
    {
        var token = new TokenV2();
        token.setAppCode("APP");
        string magic = token.randomMagicString();
        token.setDeviceUUID("device-1");

        Assert.Matches("^[0-9]{20}$", magic);
        // The app code sits in a 10-character slot padded with dots; the getters remove the
        // padding.
        Assert.Equal("APP.......", token.getContent().Substring(0, 10));
        // The 20-digit magic string fills positions 40 to 59 of the 110-character content.
        Assert.Equal(magic, token.getContent().Substring(40, 20));
        Assert.Equal(110, token.getContent().Length);
        Assert.Equal("APP", token.getAppCode());
        Assert.Equal("", token.getUserID());
        Assert.Equal(magic, token.getMagicString());
        Assert.Equal("device-1", token.getDeviceUUID());

        string hash = token.sign("sign-key");
        // sign returns a 70-character hash and stores it, so getHash returns the same value.
        Assert.Equal(70, hash.Length);
        Assert.Equal(hash, token.getHash());
    }

    [Fact]
    public void exportedTokenDecryptsBack()
    {
        var token = new TokenV2();
        token.setAppCode("APP");
        token.setUserID("alice");
        token.setYYYYMMDD(DateTime.Now.ToString("yyyyMMdd"));
        token.randomMagicString();
        token.setDeviceUUID(Guid.NewGuid().ToString());
        token.sign("sign-key");

        TokenV2 read = TokenV2.decrypt(token.export("export-key"), "export-key");

        Assert.Equal(token.getContent(), read.getContent());
        Assert.Equal("alice", read.getUserID());
        // Input that is not a token makes decrypt return null.
        Assert.Null(TokenV2.decrypt("not a token!", "export-key"));
    }
}
