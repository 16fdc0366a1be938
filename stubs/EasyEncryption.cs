// Stand-in for the EasyEncryption library (not served by NuGet): its MD5 helper, handed on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EasyEncryption
{
	public static class MD5
	{
		public static string ComputeMD5Hash(string text)
		{
			return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}
	}
}
