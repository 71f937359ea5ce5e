/*
 * Callback contract that takes one object argument, exposes its target, and can be flagged for
 * deletion.
 */
namespace selleVik.Installer.Extensions
{
    public interface IExecuteWithObject
    {
        object Target { get;}   
        void ExecuteWithObject(object parameter);
        void MarkForDeletion();
    }
}
