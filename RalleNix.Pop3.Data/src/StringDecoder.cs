/*
 * Static string helpers, of which DecodeUnicodeBase64 is used by the data classes to decode their
 * literals.
 */
using System;
using System.Security.Cryptography;
using SeriousBit.Licensing;

internal class StringDecoder
{
	internal static void Initialize(bool enabled)
	{
		
	}
	
	
	/// <summary>
	/// Maps each character to 255 minus its low byte, so 'A' (65) becomes character 190, and any
	/// character above 255 loses its high byte first.
	/// </summary>
	internal static string InvertCharacters(string text)
	{
		string result = "";
		int index;
		for(index = 0; index < text.Length; index++)
		{
			result = result + (char)(255 - (byte)text[index]);
		}
		return result;
	}
	
	
	/// <summary>
	/// Reads the decoded bytes as UTF-16 little-endian, and throws FormatException when the text is
	/// not valid Base64.
	/// </summary>
	internal static string DecodeUnicodeBase64(string text)
	{
		byte[] bytes = System.Convert.FromBase64String(text);
		return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
	}
	
	
	internal static int GetValue()
	{
		return 0;
	}
	
	
	internal static object GetState()
	{
		
		return null;
	}
	
	
	internal static void Reset()
	{
		
	}
	
}
