using System;
using System.CodeDom.Compiler;
using System.ServiceModel;


namespace KactusComBridge.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmHCaadWCF", SessionMode = SessionMode.Required)]
    public interface IServiceChannelContract
    {
        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AS_Execute", ReplyAction = "http://kactus/IKNmHCaadWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmHCaadWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/Generic", ReplyAction = "http://kactus/IKNmHCaadWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmHCaadWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmHCaadWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmHCaadWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmHCaadWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmHCaadWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmHCaadWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmHCaadWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
