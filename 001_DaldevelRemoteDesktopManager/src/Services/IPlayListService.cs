/*
 * Lists, edits, saves and deletes ConnectionPlayList objects, deleting them by name.
 * SavePlayList's overwrite flag defaults to true.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPlayListService : IService
    {
        void DeletePlayList(string name);

        ConnectionPlayList EditPlayList(ConnectionPlayList playList);

        ConnectionPlayList[] GetPlayLists();

        bool SavePlayList(ConnectionPlayList playList, bool overwrite = true);
    }
}
