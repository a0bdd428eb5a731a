/*
 * Checks how the ArgParser builder reads a POST body into a dictionary. Each test chains
 * forRequestPostText, mustHaveArgs and optional settings, then calls parse. The tests cover plain
 * JSON, quoted base64 and bodies that fail. The failure test captures Console.Error, where the
 * logging stub writes, so it can check what was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SecrectCore;
using Xunit;

public class ArgParserTests
{
    private static string base64(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void parsesJsonBodyWithMandatoryKeys()
    {
        var args = new Dictionary<string, string>();
        bool ok = ArgParser.forRequestPostText("{\"user\":\"alice\",\"pin\":\"42\"}")
            .mustHaveArgs(new[] { "user", "pin" }).onAPIMethod("login").onAPIModule("auth").parse(ref args);

        Assert.True(ok);
        Assert.Equal("alice", args["user"]);
        Assert.Equal("42", args["pin"]);
    }

    [Fact]
    public void decodesQuotedBase64BodyWithLineBreaks()
    {
        string encoded = base64("{\"user\":\"bob\",\"age\":7}");
        // The body is wrapped in quotes and has "@@" inserted after eight characters, so the
        // assertions pass only if parse strips the quotes and ignores the marker before decoding.
        string body = "\"" + encoded.Substring(0, 8) + "@@" + encoded.Substring(8) + "\"";
        var args = new Dictionary<string, object>();

        bool ok = ArgParser.forRequestPostText(body).mustHaveArgs(new[] { "user", "age" }).decodeBase64(true).parse(ref args);

        Assert.True(ok);
        Assert.Equal("bob", args["user"]);
        // With an object dictionary the JSON number 7 comes back boxed as a long, so 7L is
        // expected rather than 7.
        Assert.Equal(7L, args["age"]);
        // The static decodeBase64 returns null on bad input instead of throwing.
        Assert.Null(ArgParser.decodeBase64("not base64!"));
    }

    [Fact]
    public void badBodiesGiveFalseAndAreLogged()
    {
        var log = new StringWriter();
        TextWriter stderr = Console.Error;
        // Log lines from the stub go to Console.Error, so swapping in a StringWriter lets the
        // asserts read them; the finally block puts the real stream back for later tests.
        Console.SetError(log);
        try
        {
            var args = new Dictionary<string, string>();
            Assert.False(ArgParser.forRequestPostText("{\"user\":\"alice\"}").mustHaveArgs(new[] { "user", "pin" }).parse(ref args));
            // Keys that are present are still copied into args even though parse returns false.
            Assert.Equal("alice", args["user"]);
            // Each missing key is written after a comma, which is why the list starts with ",pin".
            Assert.Contains("missing keys: ,pin", log.ToString());

            var objects = new Dictionary<string, object>();
            Assert.False(ArgParser.forRequestPostText("not json").mustHaveArgs(new string[0])
                .onAPIModule("auth").onAPIMethod("login").parse(ref objects));
            Assert.Contains("module=auth method=login", log.ToString());

            Assert.False(ArgParser.forRequestPostText("%%%").mustHaveArgs(new string[0]).decodeBase64(true).parse(ref args));
            Assert.Contains("base64Input: %%%", log.ToString());
        }
        finally
        {
            Console.SetError(stderr);
        }
    }
}
