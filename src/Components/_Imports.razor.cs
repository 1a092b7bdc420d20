/*
 * Holds an Execute method with an empty body, so calling it does nothing.
 */
namespace Allanor.RecoveryTool.Components
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
