namespace AdvancedToolsBL.SeagateToolService {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SeagateToolService.ISeagateToolAgent")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISeagateToolAgent {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/CreateToolsInstance", ReplyAction="http://tempuri.org/ISeagateToolAgent/CreateToolsInstanceResponse")]
        void CreateToolsInstance();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetSubTest", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetSubTestResponse")]
        string GetSubTest(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetDeviceCount", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetDeviceCountResponse")]
        int GetDeviceCount();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/SelectDeviceForTesting", ReplyAction="http://tempuri.org/ISeagateToolAgent/SelectDeviceForTestingResponse")]
        void SelectDeviceForTesting(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/RunScript", ReplyAction="http://tempuri.org/ISeagateToolAgent/RunScriptResponse")]
        int RunScript(int testFunction);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/AbortTests", ReplyAction="http://tempuri.org/ISeagateToolAgent/AbortTestsResponse")]
        void AbortTests();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/InitializeSTXConn", ReplyAction="http://tempuri.org/ISeagateToolAgent/InitializeSTXConnResponse")]
        int InitializeSTXConn(string[] commandLineArgs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetDevicesModels", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetDevicesModelsResponse")]
        string[] GetDevicesModels();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetDevicesSerialNumbers", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetDevicesSerialNumbersResponse")]
        string[] GetDevicesSerialNumbers();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/ProcessRunningTests", ReplyAction="http://tempuri.org/ISeagateToolAgent/ProcessRunningTestsResponse")]
        void ProcessRunningTests();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetTestResult", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetTestResultResponse")]
        int GetTestResult(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetTestPercentage", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetTestPercentageResponse")]
        int GetTestPercentage(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/SetRepairEvent", ReplyAction="http://tempuri.org/ISeagateToolAgent/SetRepairEventResponse")]
        void SetRepairEvent();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/TryToCommunication", ReplyAction="http://tempuri.org/ISeagateToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/IS_SSD", ReplyAction="http://tempuri.org/ISeagateToolAgent/IS_SSDResponse")]
        bool IS_SSD(uint index, ref bool bIsSSD);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/SetHDDReportNum", ReplyAction="http://tempuri.org/ISeagateToolAgent/SetHDDReportNumResponse")]
        void SetHDDReportNum(string strValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetHDDReportNum", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetHDDReportNumResponse")]
        string GetHDDReportNum();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/GetHDDInfo", ReplyAction="http://tempuri.org/ISeagateToolAgent/GetHDDInfoResponse")]
        string[] GetHDDInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISeagateToolAgent/AbortCurrentHWTest", ReplyAction="http://tempuri.org/ISeagateToolAgent/AbortCurrentHWTestResponse")]
        bool AbortCurrentHWTest();
    }
}
