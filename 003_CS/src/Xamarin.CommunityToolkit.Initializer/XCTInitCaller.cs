/*
 * Calls the community toolkit's XCT.Init through one instance method.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit() => Xamarin.CommunityToolkit.Helpers.XCT.Init();
	}
}
