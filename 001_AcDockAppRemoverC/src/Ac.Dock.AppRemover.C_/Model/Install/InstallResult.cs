/*
 * The outcome of an install run; Undefined is the default value.
 */
namespace Ac.Dock.AppRemover.Model
{
  public enum InstallResult
  {
    Undefined,
    Completed,
    Failed,
    Canceled,
  }
}
