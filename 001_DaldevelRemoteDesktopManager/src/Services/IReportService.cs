/*
 * Looks up a report's descriptor and its option CSS string by the report's Guid.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IReportService : IService
    {
        String GetOptionReportCSS(System.Guid reportID);

        ReportDescriptor GetReportDescriptor(System.Guid reportID);
    }
}
