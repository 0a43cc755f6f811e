/*
 * Times named sections of code: StartProfile and StopProfile take a name, as do StartProfileLine
 * and StopProfileLine. Results are shown directly or through the IProfilingViewer. LogDebug
 * defaults to ProfilerLevel.Basic.
 */
using Core;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IProfileService : IService
    {
        bool IsEnabled { get; }

        bool IsRemoteEnabled { get; }

        IProfilingViewer Viewer { get; }

        bool IsProfilerLevel(ProfilerLevel level);

        void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Basic);

        void ShowProfileTime(string name);

        void ShowProfiles();

        void ShowViewer();

        void StartProfile(string name);

        void StartProfileLine(string name);

        void StopProfile(string name, bool debugOnly);

        void StopProfileLine(string name);
    }
}
