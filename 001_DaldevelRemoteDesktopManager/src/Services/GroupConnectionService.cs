using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Lists the folders that a list of entries uses, sorted by path: the folder entry of each
    /// path, or a folder made up for a path that has none.
    /// </summary>
    public class GroupConnectionService : IGroupConnectionService
    {
        public Connection[] GetConnectionGroupList(Connection[] connections, bool includeEmpty, bool includeParents)
        {
            SortedSet<string> groups = new SortedSet<string>();
            foreach (Connection connection in connections)
            {
                string group = connection.Group ?? string.Empty;
                if (group.Length == 0)
                {
                    if (includeEmpty)
                    {
                        groups.Add(group);
                    }
                    continue;
                }
                groups.Add(group);
                if (includeParents)
                {
                    string[] parts = group.Split('\\');
                    for (int i = 1; i < parts.Length; i++)
                    {
                        groups.Add(string.Join("\\", parts.Take(i)));
                    }
                }
            }
            return groups.Select(g => connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && c.Group == g) ?? Kernel.ConnectionService.CreateVirtualGroupConnection(g)).ToArray();
        }
    }
}
