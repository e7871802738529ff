using System;
using System.Linq;
using System.Security.Cryptography;

namespace PrintOnTheGo
{
	/// <summary>
	/// The class to generate random strings.
	/// </summary>
	public static class RandomString
	{
		static RandomNumberGenerator random = RandomNumberGenerator.Create();

		static string lowercaseAlphaChars = "abcdefghijklmnopqrstuvwxyz";
		static string numericChars = "0123456789";

		/// <summary>
		/// Gets the random string.
		/// </summary>
		/// <returns>The random string.</returns>
		/// <param name="length">Length.</param>
		public static string GetRandomString(int length)
		{
			// Draws from 62 characters, one secure draw per position; length 0 gives an empty
			// string.
			return new string(Enumerable.Repeat(lowercaseAlphaChars + lowercaseAlphaChars.ToUpper() + numericChars, length)
		  .Select(s => s[NextIndex(s.Length)]).ToArray());
		}

		static int NextIndex(int maxValue)
		{
			var bytes = new byte[4];
			// The shared generator is locked so concurrent callers do not use it at the same time.
			lock (random)
			{
				random.GetBytes(bytes);
			}
			// Modulo by 62 leaves a slight bias toward the low indices, because 2^32 is not a
			// multiple of 62.
			return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
		}
	}
}
