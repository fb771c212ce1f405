namespace JSFFileViewer
{
	/// <summary>
	/// Pairs a channel id with its colour bytes; only IsActive can change after construction, and
	/// it raises change notification.
	/// </summary>
	public class ChannelColorMapItem : ViewModelBase
	{
		private int _channelId;
		private byte[] _color;

		private bool _isActive = true;

		/// <summary>
		/// Constructor for the ChannelColorMapItem
		/// </summary>
		/// <param name="channelId">id of the channel this item represents</param>
		/// <param name="color">the color of the item</param>
		public ChannelColorMapItem(int channelId, byte[] color)
		{
			_channelId = channelId;
			_color = color;
		}

		public int ChannelId
		{
			get { return _channelId; }
		}

		public byte[] Color
		{
			get { return _color; }
		}

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				// The guard keeps assigning an unchanged value from raising PropertyChanged.
				if (_isActive != value)
				{
					_isActive = value;
					OnPropertyChanged("IsActive");
				}
			}
		}
	}
}
