using System;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace KNmHReliBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmHReliWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IReliServiceWcf
    {
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmHReliWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmHReliWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmHReliWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmHReliWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmHReliWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmHReliWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AS_Execute", ReplyAction = "http://kactus/IKNmHReliWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmHReliWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/Generic", ReplyAction = "http://kactus/IKNmHReliWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmHReliWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmHReliWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmHReliWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmHReliWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmHReliWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKNmHReliWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmHReliWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
