/*
 * Declares a three-member enum whose packer sends it as an int.
 */
namespace PurrNet.Modules
{
    public class ScenesModule
    {
        public enum CleanupStage
        {
            None,
            Unloading,
            Done
        }
    }
}
