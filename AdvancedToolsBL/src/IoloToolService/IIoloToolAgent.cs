namespace AdvancedToolsBL.IoloToolService {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IoloToolService.IIoloToolAgent")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IIoloToolAgent {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/StartScan", ReplyAction="http://tempuri.org/IIoloToolAgent/StartScanResponse")]
        void StartScan(int item);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/StartClean", ReplyAction="http://tempuri.org/IIoloToolAgent/StartCleanResponse")]
        void StartClean(int item);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/StopScan", ReplyAction="http://tempuri.org/IIoloToolAgent/StopScanResponse")]
        void StopScan();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/StopClean", ReplyAction="http://tempuri.org/IIoloToolAgent/StopCleanResponse")]
        void StopClean();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetProgress", ReplyAction="http://tempuri.org/IIoloToolAgent/GetProgressResponse")]
        int GetProgress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetItemText", ReplyAction="http://tempuri.org/IIoloToolAgent/GetItemTextResponse")]
        string GetItemText();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/IsDoneScanning", ReplyAction="http://tempuri.org/IIoloToolAgent/IsDoneScanningResponse")]
        bool IsDoneScanning();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetResult", ReplyAction="http://tempuri.org/IIoloToolAgent/GetResultResponse")]
        string GetResult();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetCleanResult", ReplyAction="http://tempuri.org/IIoloToolAgent/GetCleanResultResponse")]
        string GetCleanResult();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetResultNumber", ReplyAction="http://tempuri.org/IIoloToolAgent/GetResultNumberResponse")]
        int GetResultNumber();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/RunRescueList", ReplyAction="http://tempuri.org/IIoloToolAgent/RunRescueListResponse")]
        void RunRescueList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/GetAuslogicXML", ReplyAction="http://tempuri.org/IIoloToolAgent/GetAuslogicXMLResponse")]
        string GetAuslogicXML();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/RescueItem", ReplyAction="http://tempuri.org/IIoloToolAgent/RescueItemResponse")]
        void RescueItem(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/DeleteRescueItem", ReplyAction="http://tempuri.org/IIoloToolAgent/DeleteRescueItemResponse")]
        void DeleteRescueItem(int index);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/SetListChanged", ReplyAction="http://tempuri.org/IIoloToolAgent/SetListChangedResponse")]
        void SetListChanged(bool changed);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIoloToolAgent/TryToCommunication", ReplyAction="http://tempuri.org/IIoloToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();
    }
}
