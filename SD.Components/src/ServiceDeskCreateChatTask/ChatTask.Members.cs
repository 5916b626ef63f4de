/*
 * Holds extra members of the chat-task proxy and the types its calls return: a URL check on
 * ChatTask, the tracking/process ID pair, and one completed-event-args class per operation. Each
 * event-args class passes the results array, error, cancel flag and user state unchanged to the
 * generic ProxyCompletedEventArgs base, and only fixes the result type: bool for the two Check
 * calls, TrackingIDAndProcessID for CreateChatTaskAndReturnPID, string for CreateChatTask and
 * TrackStatus, and a string array for the two GetCurrentWorkflow calls. The constructors are
 * internal, so only code in this assembly creates these arguments.
 */
namespace SD.Components.ServiceDeskCreateChatTask {
    
    
    public partial class ChatTask {
        
        private bool useDefaultCredentialsSetExplicitly;
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    public partial class TrackingIDAndProcessID {
        
        public string WorkflowTrackingID { get; set; }
        
        public string ProcessID { get; set; }
    }
    
    public partial class CheckAutoStartCompletedEventArgs : ProxyCompletedEventArgs<bool> {
        
        internal CheckAutoStartCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CheckTimeoutsAndEscalationsCompletedEventArgs : ProxyCompletedEventArgs<bool> {
        
        internal CheckTimeoutsAndEscalationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CreateChatTaskAndReturnPIDCompletedEventArgs : ProxyCompletedEventArgs<TrackingIDAndProcessID> {
        
        internal CreateChatTaskAndReturnPIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CreateChatTaskCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        internal CreateChatTaskCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class GetCurrentWorkflowTaskIDsCompletedEventArgs : ProxyCompletedEventArgs<string[]> {
        
        internal GetCurrentWorkflowTaskIDsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class GetCurrentWorkflowTasksCompletedEventArgs : ProxyCompletedEventArgs<string[]> {
        
        internal GetCurrentWorkflowTasksCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class TrackStatusCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        internal TrackStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
}
