/*
 * One toggle in a filter list, keyed by an int. Setting IsActive to a new value calls the handler
 * passed at construction before raising the property change; setting the same value does nothing.
 */
using System;

namespace JSFFileViewer
{
    public class MessageFilterItem : ViewModelBase
    {
        int _messageId;
        /// <summary>
        /// Starts enabled, so every key is shown until it is turned off.
        /// </summary>
        bool _isActive = true;
        Action<MessageFilterItem> _isActiveChangedHandler;

        public MessageFilterItem(int aMessageId, Action<MessageFilterItem> aIsActiveChangedHandler)
        {
            _messageId = aMessageId;
            _isActiveChangedHandler = aIsActiveChangedHandler;
        }

        public int MessageId
        {
            get { return _messageId; }
        }
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    _isActiveChangedHandler.Invoke(this);
                    OnPropertyChanged("IsActive");
                }
            }
        }
    }
}
