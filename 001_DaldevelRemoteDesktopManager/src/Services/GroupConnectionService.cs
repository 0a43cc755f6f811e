using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Lists the folder paths that a list of entries uses, sorted.
    /// </summary>
    public class GroupConnectionService : IGroupConnectionService
    {
        public string[] GetConnectionGroupList(Connection[] connections, bool includeEmpty, bool includeParents)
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
            return groups.ToArray();
        }
    }
}
