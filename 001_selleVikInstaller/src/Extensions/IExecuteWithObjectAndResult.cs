/*
 * Callback contract that takes one object argument and returns an object result.
 */
namespace selleVik.Installer.Extensions
{
    public interface IExecuteWithObjectAndResult
    {
        object ExecuteWithObject(object parameter);
    }
}
