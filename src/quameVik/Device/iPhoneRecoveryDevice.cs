namespace quameVik.Device
{
	using System;

	public class iPhoneRecoveryDevice
	{
		string m_strSn ;
		byte[] m_deviceInfo;
		string m_serialNumber;
		internal iPhoneRecoveryDevice(AMRecoveryDevice device)
		{
			m_strSn = string.Empty;
			m_serialNumber = string.Empty;
            m_deviceInfo = device.data;
		}

		public byte[] RecoveryDevice 
		{ 
			get
			{
				return m_deviceInfo;
			}
		}
	
		/// <summary>
		/// Fetched once and cached in m_serialNumber. Empty means either not fetched yet or the lookup
		/// failed, so a failed lookup is tried again on the next access.
		/// </summary>
		public string SerialNumber 
		{ 
			get
			{
				if (m_serialNumber.Length  == 0)
				{
					IntPtr cfSerialNumber = IntPtr.Zero;
					try
					{
                          cfSerialNumber = MobileDevice.AMDeviceCopyValue(this.RecoveryDevice);						
					}
					catch(Exception )
					{

					}
					finally
					{
						if(cfSerialNumber != IntPtr.Zero)
						{
							m_serialNumber = Convert.ToString(CoreFoundation.CFStringToManagedString(cfSerialNumber));
						}
						else
						{
							m_serialNumber = string.Empty;
						}
					}
				}
				return m_serialNumber;
			}
		}

	}
}
