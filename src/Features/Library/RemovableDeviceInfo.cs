namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// One mounted removable storage device: where it is, how big it is, and what it calls itself.
	/// </summary>
	public class RemovableDeviceInfo
	{
		/// <summary>
		/// Full path of the folder the device is mounted at.
		/// </summary>
		public string Root { get; set; }

		/// <summary>
		/// Filesystem label, e.g. "USB_DRIVE".
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// Manufacturer portion of the model string, e.g. "Generic".
		/// </summary>
		public string Vendor { get; set; }

		/// <summary>
		/// Product name portion of the model string, e.g. "STORAGE DEVICE".
		/// </summary>
		public string Model { get; set; }

		/// <summary>
		/// Hardware serial number, empty when not available.
		/// </summary>
		public string Serial { get; set; }

		/// <summary>
		/// Id of the filesystem, e.g. "3666-E180". Used only when Serial is empty.
		/// </summary>
		public string VolumeId { get; set; }

		/// <summary>
		/// Capacity of the filesystem in bytes, or 0 when it could not be read.
		/// </summary>
		public long TotalBytes { get; set; }

		/// <summary>
		/// Free bytes on the filesystem, or 0 when it could not be read.
		/// </summary>
		public long FreeBytes { get; set; }

		/// <summary>
		/// The stable key a library keeps for this device: the serial when there is one,
		/// otherwise the volume id. Null when the device reports neither.
		/// </summary>
		public string Key
		{
			get
			{
				// A serial of only whitespace counts as none. Trimming keeps stray spaces from
				// making a new key for the same device.
				if (!string.IsNullOrWhiteSpace(Serial))
				{
					return Serial.Trim();
				}

				if (!string.IsNullOrWhiteSpace(VolumeId))
				{
					// The prefix keeps a volume id apart from a serial with the same text:
					// "3666-E180" as a volume id becomes "volume:3666-E180".
					return "volume:" + VolumeId.Trim();
				}

				return null;
			}
		}
	}
}
