namespace quameVik.Device
{
	using System;

	public class iPhoneRecoveryDevice
	{
		string m_strSn ;
		byte[] m_deviceInfo;
		string m_guid;
		internal iPhoneRecoveryDevice(AMRecoveryDevice device)
		{
			m_strSn = string.Empty;
			m_guid = string.Empty;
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
		/// Fetched once and cached in m_guid. Empty means either not fetched yet or the lookup
		/// failed, so a failed lookup is tried again on the next access.
		/// </summary>
		public string SerialNumber 
		{ 
			get
			{
				if (m_guid.Length  == 0)
				{
					IntPtr cfnumber = IntPtr.Zero;
					try
					{
                          cfnumber = MobileDevice.AMDeviceCopyValue(this.RecoveryDevice);						
					}
					catch(Exception )
					{

					}
					finally
					{
						if(cfnumber != IntPtr.Zero)
						{
							m_guid = Convert.ToString(CoreFoundation.CFStringToManagedString(cfnumber));
						}
						else
						{
							m_guid = string.Empty;
						}
					}
				}
				return m_guid;
			}
		}

	}
}
