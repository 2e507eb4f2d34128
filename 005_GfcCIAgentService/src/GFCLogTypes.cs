/*
 * Lists five log kinds with explicit values 0 to 4, so their numbers stay fixed if the members are
 * reordered.
 */
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.ServiceProcess;
using Serilog;
using System.Management;
using static GfcCIAgentService.Program;

namespace GfcCIAgentService
{
    public enum GFCLogTypes 
    {
        Tum = 0,
        TService = 1,
        PrePopulation = 2,
        LicenseServer = 3,
        LicenseClient = 4
    }
}
