// Stand-in for Xamarin.Mac's native unsigned integer System.nuint: the conversions and operators the program uses.
namespace System
{
	public struct nuint
	{
		readonly ulong value;

		nuint(ulong value) { this.value = value; }

		public static implicit operator nuint(uint value) => new nuint(value);
		public static explicit operator nuint(ulong value) => new nuint(value);
		public static implicit operator ulong(nuint value) => value.value;
		public static bool operator <(nuint a, nuint b) => a.value < b.value;
		public static bool operator >(nuint a, nuint b) => a.value > b.value;
		public static nuint operator ++(nuint a) => new nuint(a.value + 1);
	}
}
