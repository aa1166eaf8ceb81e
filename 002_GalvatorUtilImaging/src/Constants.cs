/*
 * Tolerance for comparing transformed float coordinates for near-equality.
 */
namespace Galvator.Util.Imaging
{
	internal static class Constants
	{
		public const float kepsilonSingle = 0.00001f;
	}
}
