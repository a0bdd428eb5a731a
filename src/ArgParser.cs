using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using VNPTSMAClient.SMAAPI;

namespace SecrectCore
{
	/// <summary>
	/// Class de-serializes input as a string in the form of Json, adds error trace.
	/// </summary>
	public class ArgParser
	{
		/// <summary>
		/// Log application tag
		/// </summary>
		private const string LOG_APP_TAG = "SecretCore";

		/// <summary>
		/// if the input needs to be base64 decoded before processing as json content
		/// </summary>
		private bool needDecodeBase64 = false;

		/// <summary>
		/// the input string that needs to be processed
		/// </summary>
		private string requestPostBodyText;

		/// <summary>
		/// a list of mandatory de-serialized key names in the resulted dictionary
		/// </summary>
		private string[] mustHaveKeys;

		/// <summary>
		/// api method name for trace log
		/// </summary>
		private string apiMethodName = "null";

		/// <summary>
		/// api module name for trace log
		/// </summary>
		private string apiModuleName = "null";

		/// <summary>
		/// static method to create new ArgParser instance
		/// </summary>
		/// <param name="requestPostBodyText"></param>
		/// <returns></returns>
		public static ArgParser forRequestPostText(string requestPostBodyText)
		{
			// A new parser decodes no base64 and logs "null" as method and module name until the
			// chained setters change them. mustHaveArgs must be called before parse, because the
			// key check walks mustHaveKeys and a null array throws into the catch block, making
			// parse return false.
			ArgParser ret = new ArgParser();

			ret.requestPostBodyText = requestPostBodyText;

			return ret;
		}

		/// <summary>
		/// a list of mandatory de-serialized key names in the resulted dictionary
		/// </summary>
		/// <param name="keys">array of key names</param>
		/// <returns>chainable method</returns>
		public ArgParser mustHaveArgs(String[] keys)
		{
			mustHaveKeys = keys;

			return this;
		}

		/// <summary>
		/// decode the request as base64 string, process it and de-serialize as json
		/// </summary>
		/// <param name="needDecode"></param>
		/// <returns>chainable method</returns>
		public ArgParser decodeBase64(bool needDecode)
		{
			needDecodeBase64 = needDecode;

			return this;
		}

		/// <summary>
		/// add log trace of the api method name
		/// </summary>
		/// <param name="name"></param>
		/// <returns>chainable method</returns>
		public ArgParser onAPIMethod(string name)
		{
			apiMethodName = name;

			return this;
		}

		/// <summary>
		/// add log trace of the api module name
		/// </summary>
		/// <param name="name"></param>
		/// <returns>chainable method</returns>
		public ArgParser onAPIModule(string name)
		{
			apiModuleName = name;

			return this;
		}

		/// <summary>
		/// performs the de-serialization of the string
		/// </summary>
		/// <param name="args">the result of the de-serialization. (null if there were some errors during the process)</param>
		/// <returns>if it was processed correctly.</returns>
		public bool parse(ref Dictionary<string, string> args)
		{
			string jsonInput = "";

			try
			{
				if (needDecodeBase64)
				{
					jsonInput = decodeBase64(requestPostBodyText);
				}
				else
				{
					jsonInput = requestPostBodyText;
					// Only the plain JSON path logs its input up front. Decoded text is logged
					// only when keys are missing.
					InsideAPI.restApiCall(LOG_APP_TAG, apiMethodName + ": " + "input: " + jsonInput);
				}

				Dictionary<string, string> argsLoc = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonInput);

				bool allOk = true;

				string msg = "";

				// CHECK
				foreach (string key in mustHaveKeys)
				{
					if (!argsLoc.ContainsKey(key))
					{
						allOk = false;
						// The list keeps a leading comma, e.g. missing "a" and "b" gives ",a,b".
						msg += "," + key;
					}
				}

				// The dictionary is handed back even when keys are missing, so the caller gets the
				// partial result together with false. On an exception, args keeps the value the
				// caller passed in.
				args = argsLoc;

				if (allOk)
				{
					return true;
				}
				else
				{
					InsideAPI.restApiCall(LOG_APP_TAG, apiMethodName + ": " + "jsonInput: " + jsonInput + " missing keys: " + msg);

					return false;
				}
			}
			catch (Exception ex)
			{
				// The log carries the body exactly as received, not the decoded text, labelled by
				// the mode in use.
				if (needDecodeBase64)
					InsideAPI.fatalError(LOG_APP_TAG, "anonymous", apiModuleName, apiMethodName, "base64Input: " + requestPostBodyText + " Ex: " + ex.Message);
				else
					InsideAPI.fatalError(LOG_APP_TAG, "anonymous", apiModuleName, apiMethodName, "jsonInput: " + requestPostBodyText + " Ex: " + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// performs the de-serialization of the string
		/// </summary>
		/// <param name="args">the result of the de-serialization. (null if there were some errors during the process)</param>
		/// <returns>if it was processed correctly</returns>
		public bool parse(ref Dictionary<string, object> args)
		{
			string jsonInput = "";

			try
			{
				if (needDecodeBase64)
				{
					jsonInput = decodeBase64(requestPostBodyText);
				}
				else
				{
					jsonInput = requestPostBodyText;
					InsideAPI.restApiCall(LOG_APP_TAG, apiMethodName + ": " + "input: " + jsonInput);
				}

				// Values keep their JSON types here. Nested objects and arrays come back as
				// Json.NET tokens, while the string overload cannot hold them and ends in the
				// catch block.
				Dictionary<string, object> argsLoc = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonInput);

				bool allOk = true;

				string msg = "";

				// CHECK
				foreach (string key in mustHaveKeys)
				{
					if (!argsLoc.ContainsKey(key))
					{
						allOk = false;
						msg += "," + key;
					}
				}

				args = argsLoc;

				if (allOk)
				{
					return true;
				}
				else
				{
					InsideAPI.restApiCall(LOG_APP_TAG, apiMethodName + ": " + "jsonInput: " + jsonInput + " missing keys: " + msg);

					return false;
				}
			}
			catch (Exception ex)
			{
				if (needDecodeBase64)
					InsideAPI.fatalError(LOG_APP_TAG, "anonymous", apiModuleName, apiMethodName, "base64Input: " + requestPostBodyText + " Ex: " + ex.Message);
				else
					InsideAPI.fatalError(LOG_APP_TAG, "anonymous", apiModuleName, apiMethodName, "jsonInput: " + requestPostBodyText + " Ex: " + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Reverses the transport encoding. One pair of surrounding quotes is stripped, and "@@"
		/// turns back into newlines, which Convert.FromBase64String ignores as whitespace. Any
		/// failure, including null input, returns null.
		/// </summary>
		public static string decodeBase64(string inputBase64)
		{
			try
			{
				if (inputBase64.StartsWith("\""))
				{
					// When the text starts with a quote, its last character is dropped as well,
					// e.g. "\"QUJD\"" becomes "QUJD". A lone "\"" makes Substring throw, which
					// leads to null.
					inputBase64 = inputBase64.Substring(1, inputBase64.Length - 2);
				}

				inputBase64 = inputBase64.Replace("@@", "\n");

				byte[] bytes = Convert.FromBase64String(inputBase64);

				return Encoding.UTF8.GetString(bytes);
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
