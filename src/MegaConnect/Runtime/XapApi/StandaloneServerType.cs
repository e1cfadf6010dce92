/*
 * Kinds of standalone server numbered 1 to 6, with None (0) meaning no type.
 */
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    public enum StandaloneServerType
    {
        None = 0,
        ESG = 1,
        RemoteAgent = 2,
        EndUserWebService = 3,
        AdminWebService = 4,
        CloudConnectBLService = 5,
        RemoteAgentWebService = 6,
    }
}
