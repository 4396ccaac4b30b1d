// Stand-in for the libraries the game only imports (P31RestKit, Tenjin, DeviceKit, Anti-Cheat Toolkit, MiniJSON): empty namespaces, one placeholder type each, nothing to call.
namespace P31RestKit
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Tenjin_Internal
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace DeviceKit
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace MiniJSON
{
	internal static class NamespacePlaceholder
	{
	}
}
