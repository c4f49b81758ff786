// Stand-in: the IAppServer interface of the Midas type library, which the COM data-access
// client calls. No registry serves it, so only the seven AS_* members that KNmMahpe
// implements are declared here, in the signatures it implements.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);
        Object AS_DataRequest(string ProviderName, object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(string ProviderName, ref object OwnerData);
        Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
