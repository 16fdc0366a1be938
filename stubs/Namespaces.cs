// Stand-in for Xamarin.Mac's CoreGraphics and Security namespaces, which the program only names with `using`.
namespace CoreGraphics
{
	internal static class NamedOnly { }
}

namespace Security
{
	internal static class NamedOnly { }
}
