/*
 * Event-argument classes for device connection events: a failed connect with its error code, a
 * connection change with the device, notification id and action, a recovery-mode connection
 * change, and a plain listen message. Each is filled in its constructor. Only the retry flag,
 * error code and message can be changed afterwards.
 */
using System;
namespace quameVik.Device
{
	public class ConnectFailedEventArgs : EventArgs
	{
		private bool retry;
		private kAMDError errorCode;
		/// <summary>
		/// Starts false. Because handlers receive this same instance, a value they set is visible
		/// to any code that holds it after the event.
		/// </summary>
		public bool Retry
		{
			get
			{
				return this.retry;
			}
			set
			{
				this.retry = value;
			}
		}
		public kAMDError ErrorCode
		{
			get
			{
				return this.errorCode;
			}
			set
			{
				this.errorCode = value;
			}
		}
		public ConnectFailedEventArgs(kAMDError errcode)
		{
			this.ErrorCode = errcode;
		}
	}
	public class ConnectionChangedEventArgs : EventArgs
	{
		private DeviceAction action;
		private iPhoneDevice _iPhoneDevice;
		private string udid;
		private int notificationId;
		public DeviceAction Action
		{
			get
			{
				return this.action;
			}
		}
		public iPhoneDevice Device
		{
			get
			{
				return this._iPhoneDevice;
			}
		}
		public ConnectionChangedEventArgs(iPhoneDevice device, int notificationId, DeviceAction action)
		{
			this._iPhoneDevice = device;
			this.notificationId = notificationId;
			this.action = action;
			// A null device is accepted, and the identifier is then left null.
			if (device != null)
			{
				this.udid = device.Identifier;
			}
		}
	}
	public class RecoveryConnectionChangedEventArgs : EventArgs
	{
		private DeviceAction action;
		private iPhoneRecoveryDevice recoverDevice;
		private string serialNumber;
		internal RecoveryConnectionChangedEventArgs(iPhoneRecoveryDevice device, DeviceAction action)
		{
			this.recoverDevice = device;
			this.action = action;
			// The device must be non-null, because its SerialNumber is read unconditionally.
			this.serialNumber = device.SerialNumber;
		}
	}
	public class ListenEventArgs : EventArgs
	{
		private string message;
		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
				this.message = value;
			}
		}
		public ListenEventArgs(string message)
		{
			this.Message = message;
		}
	}
}
