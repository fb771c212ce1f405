/*
 * Keeps all log text in one bindable string: each added message is appended with a line break
 * after it, and every change, clearing included, raises a LogMessages change notification.
 */
using System;

namespace JSFFileViewer
{
    public class Logger  : ViewModelBase
    {
        private string logMessages = string.Empty;
        public string LogMessages
        {
            get { return logMessages; }
            set {
                logMessages = value;
                OnPropertyChanged("LogMessages");
            }
        }

        public void AddLogMessage(string log){
            LogMessages = logMessages + log + Environment.NewLine;
        }
        public void Clear()
        {
            LogMessages = string.Empty;
        }
    }
}
