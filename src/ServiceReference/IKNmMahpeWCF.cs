using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Midas;

namespace KNmMahpeBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmMahpeWCF")]
    public interface IKNmMahpeWCF
    {
        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMahpeWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        #region "Metodos"
        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMahpeWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/Generic", ReplyAction = "http://kactus/IKNmMahpeWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMahpeWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMahpeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMahpeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMahpeWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMahpeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmMahpeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMahpeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion

    }
}
