/*
 * Adds string.ToInt32(), a thin wrapper over Convert.ToInt32.
 */
namespace Allanor.RecoveryTool.Extensions
{
    public static class StringExtensions
    {
        public static int ToInt32(this string val)
        {
            return Convert.ToInt32(val);
        }
    }
}
