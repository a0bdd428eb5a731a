// A caller's use of the library: parse a request body, make and check a code, encrypt, hash and issue a token.
using System;
using System.Collections.Generic;
using SecrectCore;

var values = new Dictionary<string, string>();
// mustHaveArgs lists the keys the body must contain, and parse returns false if any are missing.
bool parsed = ArgParser.forRequestPostText("{\"user\":\"alice\",\"device\":\"phone-1\"}")
    .mustHaveArgs(new[] { "user", "device" }).onAPIModule("Example").onAPIMethod("login").parse(ref values);
Console.WriteLine("parsed: " + parsed + ", user=" + values["user"] + ", device=" + values["device"]);

// The code covers one hour, so verify must be given the same "yyyyMMddHH" string.
string time = DateTime.Now.ToString("yyyyMMddHH");
string code = SimpleAuthenticator.createVerifyCode("private-key", time);
Console.WriteLine("code: " + code + ", verify: " + SimpleAuthenticator.verify("private-key", time, code));

string cipher = SimpleAuthenticator.Encrypt("hello world", "secret-key");
// Decrypt must be given the same key that Encrypt used.
Console.WriteLine("encrypted: " + cipher + ", decrypted: " + SimpleAuthenticator.Decrypt(cipher, "secret-key"));
Console.WriteLine("MD5 of abc: " + StringCrypto.GetHashString("abc"));

var token = new TokenV2();
token.setAppCode("APP01");
token.setUserID("alice");
token.setYYYYMMDD(DateTime.Now.ToString("yyyyMMdd"));
token.randomMagicString();
token.setDeviceUUID(Guid.NewGuid().ToString());
// Signing before export is what gives read.getHash() a value.
token.sign("sign-key");
string exported = token.export("export-key");
// decrypt only reads the token back with the key that was passed to export.
TokenV2 read = TokenV2.decrypt(exported, "export-key");
Console.WriteLine("token: " + exported);
Console.WriteLine("read back: app=" + read.getAppCode() + " user=" + read.getUserID() + " date=" + read.getYYYYMMDD()
    + " magic=" + read.getMagicString() + " device=" + read.getDeviceUUID() + " hash=" + read.getHash());
