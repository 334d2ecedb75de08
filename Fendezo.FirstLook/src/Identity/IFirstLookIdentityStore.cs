/*
 * Abstracts where the client's UUID is kept: load, save and clear it.
 */
namespace Fendezo.FirstLook.Identity
{
    public interface IFirstLookIdentityStore
    {
        string LoadUuid();
        bool SaveUuid(string uuid);
        void ClearUuid();
    }
}
